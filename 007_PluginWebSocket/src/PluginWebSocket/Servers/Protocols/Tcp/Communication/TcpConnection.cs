using System;
using System.Diagnostics;
using System.Net;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Protocols.Tcp.Communication
{
	/// <summary>
	/// Represents a TCP connection.
	/// </summary>
	public sealed class TcpConnection : IConnection<TcpClient>, IDisposable
	{
		/// <summary>
		/// Contains the client of the TCP connection.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TcpClient _client;

		/// <summary>
		/// Contains a flag indicating whether the connection is disposed.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _isDisposed;

		/// <summary>
		/// Contains the <see cref="_isDisposed"/> lock.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Object _isDisposedLock = new Object();

		/// <summary>
		/// Constructs a TCP connection.
		/// </summary>
		/// <param name="client">The TCP client.</param>
		/// <exception cref="ArgumentNullException"><paramref name="client"/> is <see langword="null"/>.</exception>
		internal TcpConnection(TcpClient client)
		{
			// Check if the client is null.
			_client = client ?? throw new ArgumentNullException(nameof(client));
		}

		/// <summary>
		/// Gets a value indicating whether the connection is secured.
		/// </summary>
		public Boolean IsSecured => _client.IsSecured;

		/// <summary>
		/// Gets a value indicating whether certificate revocation status is checked during authentication in secured connections.
		/// </summary>
		public Boolean CheckCertificateRevocationStatus => _client.CheckCertificateRevocationStatus;

		/// <summary>
		/// Gets the general encryption algorithm used for data in secured connections.
		/// </summary>
		public CipherAlgorithmType CipherAlgorithm => _client.CipherAlgorithm;

		/// <summary>
		/// Gets the strength of the bulk data encryption algorithm in secured connections.
		/// </summary>
		public Int32 CipherStrength => _client.CipherStrength;

		/// <summary>
		/// Gets the algorithm used for generating message authentication codes (MACs).
		/// </summary>
		public HashAlgorithmType HashAlgorithm => _client.HashAlgorithm;

		/// <summary>
		/// Gets the strength of the MAC algorithm.
		/// </summary>
		public Int32 HashStrength => _client.HashStrength;

		/// <summary>
		/// Gets a value indicating whether the client is authenticated in secured connections.
		/// </summary>
		public Boolean IsAuthenticated => _client.IsAuthenticated;

		/// <summary>
		/// Gets a value indicating whether all messages exchanged in a secured connection are encrypted.
		/// </summary>
		public Boolean IsEncrypted => _client.IsEncrypted;

		/// <summary>
		/// Gets a value indicating whether both client and server have been authenticated in a secured connection.
		/// </summary>
		public Boolean IsMutuallyAuthenticated => _client.IsMutuallyAuthenticated;

		/// <summary>
		/// Gets a value indicating whether all messages exchanged in a secured connection are signed.
		/// </summary>
		public Boolean IsSigned => _client.IsSigned;

		/// <summary>
		/// Gets the algorithm used for secure key exchange in in secured connections.
		/// </summary>
		public ExchangeAlgorithmType KeyExchangeAlgorithm => _client.KeyExchangeAlgorithm;

		/// <summary>
		/// Gets the strength of the key exchange algorithm in secured connections.
		/// </summary>
		public Int32 KeyExchangeStrength => _client.KeyExchangeStrength;

		/// <summary>
		/// Gets the local certificate used for authenticating the local computer in SSL secured connections.
		/// </summary>
		/// <returns>An object that represents the local certificate.</returns>
		public X509Certificate? LocalCertificate => _client.LocalCertificate;

		/// <summary>
		/// Gets the WebSocket client.
		/// </summary>
		TcpClient IConnection<TcpClient>.WebSocket => _client;

		/// <summary>
		/// Gets the certificate used by the remote party to authenticate the remote computer in secured connections.
		/// </summary>
		/// <returns>An object that represents the certificate used by the remote computer to authenticate the remote computer.</returns>
		public X509Certificate? RemoteCertificate => _client.RemoteCertificate;

		/// <summary>
		/// Gets the protocol used to authenticate this TCP connection in secured connections.
		/// </summary>
		public SslProtocols SslProtocol => _client.SslProtocol;

		/// <summary>
		/// Gets the Transport Context used by the ChannelBinding class to support  extended protection for authentication of secured connections.
		/// </summary>
		public TransportContext? TransportContext => _client.TransportContext;

		/// <summary>
		/// Disposes the connection.
		/// </summary>
		void IDisposable.Dispose() => Dispose(true);

		/// <summary>
		/// Disposes or finalizes the connection.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		private void Dispose(Boolean disposing)
		{
			// Lock the dispose.
			lock (_isDisposedLock)
			{
				// Check if the object is not disposed.
				if (!(_isDisposed))
				{
					// Check if we're disposing managed resources.
					if (disposing)
					{
						// Dispose the client.
						_client.Dispose();
					}
				}

				// Indicate that the connection is disposed.
				_isDisposed = true;
			}
		}
	}
}
