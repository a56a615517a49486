using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PluginWebSocket.Security;

/// <summary>
///   Provides the callbacks that validate the certificate of a remote party.
/// </summary>
public static class CertificateValidation
{
#region Properties

   /// <summary>
   ///   Gets the callback that accepts a remote certificate only if the default validation found no error and an X509 chain
   ///   built with the full X509 chain policy (online revocation check of the entire chain) is valid.
   ///   <para>See <see cref="CertificateValidationMethod.Full" />.</para>
   /// </summary>
   public static RemoteCertificateValidationCallback FullRemoteCertificateValidationCallback => ValidateFull;

#endregion
#region Methods

   private static bool ValidateFull(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
   {
      // Without a certificate there is no chain to build; the default validation decides alone.
      if (sslPolicyErrors != SslPolicyErrors.None || certificate is null)
      {
         return sslPolicyErrors == SslPolicyErrors.None;
      }

      using var fullChain = new X509Chain();
      fullChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
      fullChain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
      fullChain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
      return fullChain.Build(certificate as X509Certificate2 ?? new X509Certificate2(certificate));
   }

#endregion
}
