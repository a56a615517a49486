using System;
using System.Net;
using System.Net.WebSockets;
using PluginWebSocket.Clients;
using PluginWebSocket.Servers.Base;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Protocols.Tcp.Communication;
using PluginWebSocket.Servers.Protocols.Tcp.Communication.Security;
using Internals.Events.Extensions;

namespace PluginWebSocket.Servers.Protocols.Tcp
{
    /// <summary>
    /// The <see cref="WebSocket"/> server utilizing the <see cref="ITcpWebSocketServer"/> protocol.
    /// </summary> 
    public class TcpSingleWebSocketServer : SingleWebSocketServer<TcpConfiguration, TcpRequest, TcpConnection, TcpClient, WebSocketClient<WebSocket>>, 
                                            ITcpWebSocketServer
    {
        #region Construction/Destruction

        /// <summary>
        /// Every public constructor ends here, through the overload below, with a new
        /// Communication.TcpListener built from the protocol, address and port.
        /// </summary>
        private TcpSingleWebSocketServer(IListener<TcpConfiguration, TcpRequest> listener)
            : base(listener)
        {
        }

        /// <summary>
        /// The overloads that take only an address pass port 0. The string overload uses
        /// IPAddress.Parse, so a host name throws FormatException instead of being resolved. A
        /// default(WebSocketEndpoint) passes a null address on unchecked.
        /// </summary>
        private TcpSingleWebSocketServer(WebSocketProtocol protocol, IPAddress address, UInt16 port)
            : this(new Communication.TcpListener(protocol, address, port))
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpSingleWebSocketServer"/> object.
        /// </summary>
        /// <param name="endpoint">A value that represents the WebSocket endpoint.</param>
        public TcpSingleWebSocketServer(WebSocketEndpoint endpoint) 
            : this(endpoint.Protocol, endpoint.Address, endpoint.Port)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpSingleWebSocketServer"/> object.
        /// </summary>
        /// <param name="protocol">The value(s) indicating the WebSocket protocol(s) to utilize.</param>
        /// <param name="address">An <see cref="IPAddress"/> value indicating the endpoint to listen upon.</param>
        public TcpSingleWebSocketServer(WebSocketProtocol protocol, IPAddress address) 
            : this(protocol, address, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpSingleWebSocketServer"/> object.
        /// </summary>
        /// <param name="protocol">The value(s) indicating the WebSocket protocol(s) to utilize.</param>
        /// <param name="address">The value indicating the endpoint to listen upon.</param>
        public TcpSingleWebSocketServer(WebSocketProtocol protocol, String address)
            : this(protocol, IPAddress.Parse(address))
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Determines whether a client is open.
        /// </summary>
        /// <param name="client">The <see cref="WebSocketClient{WebSocket}"/> client.</param>
        /// <returns>A value indicating whether the client is open.</returns>
        protected override Boolean IsClientOpen(WebSocketClient<WebSocket> client)
        {
            // A null client throws instead of simply reading as not open.
            _ = client ?? throw new ArgumentNullException(nameof(client));

            // Only Open counts. Connecting, CloseSent, CloseReceived, Closed and Aborted all
            // report the client as not open, so a session partway through its closing handshake is
            // already treated as gone.
            return WebSocketState.Open == client.State;
        }

        /// <summary>
        /// Creates a <see cref="WebSocketClient{WebSocket}"/> instance for the client.
        /// </summary>
        /// <param name="webSocket">The <see cref="TcpClient"/> client.</param>        
        /// <param name="writer">The <see cref="TextWriter"/> instance to diagnose</param>
        /// <returns>The <see cref="WebSocketClient{WebSocket}"/> client instance.</returns>
        protected override WebSocketClient<WebSocket> CreateClient(TcpClient webSocket, System.IO.TextWriter writer)
            => TcpWebSocketServer.ConvertClient(webSocket, Configuration.Endpoint, writer);

        #endregion

        #region Events

        /// <inheritdoc/>        
        SslConfiguration Base.Communication.ISecurable.Secure() => SecureConnection.Return(this, System.EventArgs.Empty);

        /// <summary>
        /// Occurs when a secure connection is negotiated.
        /// </summary>
        public event Func<Object, EventArgs, SslConfiguration> SecureConnection;

        #endregion
    }
}
