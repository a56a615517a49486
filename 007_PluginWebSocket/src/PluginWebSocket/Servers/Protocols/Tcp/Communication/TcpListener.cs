using System;
using System.Net;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Base.Communication.Callbacks;
using PluginWebSocket.Servers.Protocols.Tcp.Communication.Security;

namespace PluginWebSocket.Servers.Protocols.Tcp.Communication
{
	/// <summary>
	/// Represents a TCP listener.
	/// </summary>
	internal sealed class TcpListener : System.Net.Sockets.TcpListener, IListener<TcpConfiguration, TcpRequest>, IConfigurable<TcpConfiguration>
	{
		/// <summary>
		/// Constructs a TCP listener.
		/// </summary>
		/// <param name="protocol">The protocol.</param>
		/// <param name="address">The local IP address.</param>
		/// <param name="port">The local port.</param>
		/// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"/>.</exception>
		public TcpListener(WebSocketProtocol protocol, IPAddress address, UInt16 port) : base(address ?? throw new ArgumentNullException(nameof(address)), port) => Configuration = new TcpConfiguration(this, protocol);

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		public TcpConfiguration Configuration { get; }

		/// <summary>
		/// Gets a value indicating whether the listener is listening.
		/// </summary>
		public Boolean IsListening => Active;

		/// <summary>
		/// Closes the listener.
		/// </summary>
		public void Close() => Stop();

		/// <summary>
		/// Aborts the listener.
		/// </summary>
		public void Abort() => Stop();

		/// <summary>
		/// Begins retrieving a request.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <param name="state">The callback argument, which is used to store the arguments required for end retrieving a request.</param>
		/// <returns>The status of the retrieval.</returns>
		public IAsyncResult BeginRetrieveRequest(AsyncCallback callback, Object? state) => BeginAcceptTcpClient(callback, state);

		/// <summary>
		/// Ends retrieving a request.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object.</param>
		/// <returns>A request.</returns>
		public TcpRequest EndRetrieveRequest(IAsyncResult asyncResult)
		{
			// Accept the TCP client.
			System.Net.Sockets.TcpClient client = EndAcceptTcpClient(asyncResult);

			// Check whether the configuration is secured.
			TcpClient newClient;
			// For a secure endpoint, the accept call's async state must implement ISecurable and
			// supplies the TLS configuration. The handshake runs synchronously in the TcpClient
			// constructor, so this call blocks until authentication finishes or throws.
			if (Configuration.Endpoint.Protocol == WebSocketProtocol.WebSocketSecure)
			{
				// Check if the async result is null.
				asyncResult.ThrowIfNull(nameof(asyncResult));

				// Check if the state is not null.
				Object state = asyncResult.AsyncState ?? throw new ArgumentException("Async state cannot be null.", nameof(asyncResult));

				// Check if the cast is invalid.
				if (state is not ISecurable securableObject) throw new InvalidCastException($"Unable to cast object of type '{state.GetType()}' to type '{typeof(ISecurable)}'.");

				// Secure the client.
				newClient = new TcpClient(client, securableObject.Secure());
			}
			else
			{
				// Construct an unsecured client.
				newClient = new TcpClient(client);
			}

			// Create a request. 
			return new TcpRequest(newClient);
		}

		/// <summary>
		/// Starts the listener.
		/// </summary>
		void IListener<TcpConfiguration, TcpRequest>.Start() => Start();

		/// <summary>
		/// Stops the listener.
		/// </summary>
		void IListener<TcpConfiguration, TcpRequest>.Stop() => Stop();
	}
}
