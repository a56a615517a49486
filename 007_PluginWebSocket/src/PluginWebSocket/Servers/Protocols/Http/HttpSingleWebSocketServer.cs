/*
 * Single-client WebSocket server over HttpListener. It has the same constructor funnel as the
 * multi-client variant: an explicit port means a fixed bind, and otherwise port 0 makes the
 * listener search a range. On top of that it tells the SingleWebSocketServer base whether its
 * current client is still open, judged by the WebSocket state. Clients are created through the
 * shared HttpWebSocketServer factory.
 */
using System;
using System.Net.WebSockets;
using PluginWebSocket.Servers.Base;
using PluginWebSocket.Servers.Protocols.Http.Communication;

namespace PluginWebSocket.Servers.Protocols.Http
{
    public class HttpSingleWebSocketServer : SingleWebSocketServer<HttpConfiguration, HttpRequest, HttpConnection, WebSocket, Clients.WebSocketClient<WebSocket>>, IHttpWebSocketServer
    {
        private HttpSingleWebSocketServer(HttpListener listener) : base(listener)
        {
        }

        private HttpSingleWebSocketServer(WebSocketProtocol protocol, System.Net.IPAddress address, ushort port, Internals.Limits.Range<ushort> portRange) : this(new HttpListener(protocol, address, port, portRange))
        {
        }

        /// <summary>
        /// Binds the endpoint's port. If that port is 0, Start searches Common.IANA.PortRange
        /// instead.
        /// </summary>
        public HttpSingleWebSocketServer(WebSocketEndpoint endpoint) : this(endpoint.Protocol, endpoint.Address, endpoint.Port, Common.IANA.PortRange)
        {
        }

        /// <summary>
        /// Passing port 0 makes Start try minPort upward until it finds a port that is not taken.
        /// </summary>
        public HttpSingleWebSocketServer(WebSocketProtocol protocol, System.Net.IPAddress address, ushort minPort, ushort maxPort) : this(protocol, address, default, new Internals.Limits.Range<ushort>(minPort, maxPort))
        {
        }

        /// <summary>
        /// IPAddress.Parse throws for text that is not an IP address, before any listener is
        /// created.
        /// </summary>
        public HttpSingleWebSocketServer(WebSocketProtocol protocol, string address, ushort minPort, ushort maxPort) : this(protocol, System.Net.IPAddress.Parse(address), minPort, maxPort)
        {
        }

        /// <summary>
        /// No port or range given, so Start searches Common.IANA.PortRange.
        /// </summary>
        public HttpSingleWebSocketServer(WebSocketProtocol protocol, System.Net.IPAddress address) : this(protocol, address, default, Common.IANA.PortRange)
        {
        }

        public HttpSingleWebSocketServer(WebSocketProtocol protocol, string address) : this(protocol, System.Net.IPAddress.Parse(address))
        {
        }

        /// <summary>
        /// Only WebSocketState.Open counts as open. Connecting, CloseSent, CloseReceived, Closed
        /// and Aborted all return false, and a null client throws.
        /// </summary>
        protected override bool IsClientOpen(Clients.WebSocketClient<WebSocket> client)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(client, nameof(client));

            return client.State == WebSocketState.Open;
        }

        protected override Clients.WebSocketClient<WebSocket> CreateClient(WebSocket webSocket, System.IO.TextWriter? writer)
        {
            // The endpoint is read at creation time and carries the port that was actually bound.
            return HttpWebSocketServer.CreateClient(webSocket, Configuration.Endpoint, writer);
        }
    }
}
