/*
 * Multi-client WebSocket server over HttpListener. Every public constructor funnels into the
 * private one that builds an HttpListener and hands it to the MultiWebSocketServer base. An
 * explicit port means a fixed bind. Otherwise the port is 0 and the listener searches the given
 * range or Common.IANA.PortRange. Clients are created through the shared HttpWebSocketServer
 * factory.
 */
using System;
using System.Net.WebSockets;
using PluginWebSocket.Servers.Base;
using PluginWebSocket.Servers.Protocols.Http.Communication;

namespace PluginWebSocket.Servers.Protocols.Http
{
    public class HttpMultiWebSocketServer : MultiWebSocketServer<HttpConfiguration, HttpRequest, HttpConnection, WebSocket, Clients.WebSocketClient<WebSocket>>, IHttpWebSocketServer
    {
        private HttpMultiWebSocketServer(HttpListener listener) : base(listener)
        {
        }

        private HttpMultiWebSocketServer(WebSocketProtocol protocol, System.Net.IPAddress address, ushort port, Internals.Limits.Range<ushort> portRange) : this(new HttpListener(protocol, address, port, portRange))
        {
        }

        /// <summary>
        /// Binds the endpoint's port. If that port is 0, Start searches Common.IANA.PortRange
        /// instead.
        /// </summary>
        public HttpMultiWebSocketServer(WebSocketEndpoint endpoint) : this(endpoint.Protocol, endpoint.Address, endpoint.Port, Common.IANA.PortRange)
        {
        }

        /// <summary>
        /// Passing port 0 makes Start try minPort upward until it finds a port that is not taken.
        /// </summary>
        public HttpMultiWebSocketServer(WebSocketProtocol protocol, System.Net.IPAddress address, ushort minPort, ushort maxPort) : this(protocol, address, default, new Internals.Limits.Range<ushort>(minPort, maxPort))
        {
        }

        /// <summary>
        /// IPAddress.Parse throws for text that is not an IP address, before any listener is
        /// created.
        /// </summary>
        public HttpMultiWebSocketServer(WebSocketProtocol protocol, string address, ushort minPort, ushort maxPort) : this(protocol, System.Net.IPAddress.Parse(address), minPort, maxPort)
        {
        }

        /// <summary>
        /// No port or range given, so Start searches Common.IANA.PortRange.
        /// </summary>
        public HttpMultiWebSocketServer(WebSocketProtocol protocol, System.Net.IPAddress address) : this(protocol, address, default, Common.IANA.PortRange)
        {
        }

        public HttpMultiWebSocketServer(WebSocketProtocol protocol, string address) : this(protocol, System.Net.IPAddress.Parse(address))
        {
        }

        /// <summary>
        /// Configuration.Endpoint is read when the client is created, so the client receives the
        /// port that was actually bound.
        /// </summary>
        protected override Clients.WebSocketClient<WebSocket> CreateClient(WebSocket webSocket, System.IO.TextWriter? writer)
        {
            return HttpWebSocketServer.CreateClient(webSocket, Configuration.Endpoint, writer);
        }
    }
}
