/*
 * Immutable set of TLS options for the TCP server, all fixed at construction. Default differs from
 * a plain constructor call only by setting
 * CertificateValidation.FullRemoteCertificateValidationCallback. Its other settings are the
 * constructor defaults: RequireEncryption, no server certificate, no client certificate required,
 * SslProtocols.None and no revocation check.
 */
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using PluginWebSocket.Security;

namespace PluginWebSocket.Servers.Protocols.Tcp.Communication.Security
{
    public sealed class SslConfiguration
    {
        public SslConfiguration(RemoteCertificateValidationCallback? userCertificateValidationCallback = null, LocalCertificateSelectionCallback? userCertificateSelectionCallback = null, EncryptionPolicy encryptionPolicy = EncryptionPolicy.RequireEncryption, X509Certificate? serverCertificate = null, bool clientCertificateRequired = false, SslProtocols enabledSslProtocols = SslProtocols.None, bool checkCertificateRevocation = false)
        {
            UserCertificateValidationCallback = userCertificateValidationCallback;
            UserCertificateSelectionCallback = userCertificateSelectionCallback;
            EncryptionPolicy = encryptionPolicy;
            ServerCertificate = serverCertificate;
            ClientCertificateRequired = clientCertificateRequired;
            EnabledSslProtocols = enabledSslProtocols;
            CheckCertificateRevocation = checkCertificateRevocation;
        }

        /// <summary>
        /// Builds a new instance on every read, so callers never share one object.
        /// </summary>
        public static SslConfiguration Default =>
            new(CertificateValidation.FullRemoteCertificateValidationCallback);

        public RemoteCertificateValidationCallback? UserCertificateValidationCallback { get; }

        public LocalCertificateSelectionCallback? UserCertificateSelectionCallback { get; }

        public EncryptionPolicy EncryptionPolicy { get; }

        /// <summary>
        /// Null unless given. Default leaves it null, so a server certificate must be passed to the
        /// constructor explicitly.
        /// </summary>
        public X509Certificate? ServerCertificate { get; }

        public bool ClientCertificateRequired { get; }

        public SslProtocols EnabledSslProtocols { get; }

        public bool CheckCertificateRevocation { get; }
    }
}
