using System;
using System.Diagnostics;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Protocols.Tcp.Communication
{
	/// <summary>
	/// Represents the configuration of a TCP listener.
	/// </summary>
	public readonly struct TcpConfiguration : IConfiguration
	{
		/// <summary>
		/// Represents an error about an invalid TCP configuration.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const String ErrorInvalidConfiguration = "Invalid TCP configuration.";

		/// <summary>
		/// Contains the listener.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TcpListener _listener;

		/// <summary>
		/// Contains the protocol.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly WebSocketProtocol _protocol;

		/// <summary>
		/// Gets the endpoint.
		/// </summary>
		/// <exception cref="InvalidOperationException">The listener is <see langword="null"/> or the local endpoint of the listener is null.</exception>
		public WebSocketEndpoint Endpoint
		{
			// The endpoint is built from the listener's bound local endpoint, so after binding to
			// port 0 it reports the port the system actually chose. The cast assumes an IP
			// endpoint, and a port above 65535 cannot occur, so the UInt16 conversion holds.
			get
			{
				// Check if the configuration is specified.
				if (_listener is null) throw new InvalidOperationException(ErrorInvalidConfiguration);

				// Check if the local endpoint is null.
				System.Net.EndPoint endpoint = _listener.LocalEndpoint ?? throw new InvalidOperationException("Local endpoint cannot be null.");

				// Cast the endpoint.
				System.Net.IPEndPoint ipEndpoint = (System.Net.IPEndPoint) endpoint;

				// Get the address and port.
				return new WebSocketEndpoint(_protocol, ipEndpoint.Address, Convert.ToUInt16(ipEndpoint.Port));
			}
		}

		/// <summary>
		/// Constructs a TCP configuration.
		/// </summary>
		/// <param name="listener">The TCP listener.</param>
		/// <param name="protocol">The protocol.</param>
		internal TcpConfiguration(TcpListener listener, WebSocketProtocol protocol)
		{
			// Check if the listener is not null.
			_listener = listener ?? throw new ArgumentNullException(nameof(listener));

			// Assign the protocol.
			_protocol = protocol;
		}
	}
}
