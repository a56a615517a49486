/*
 * Read-only view of the handshake data of an accepted HttpListener WebSocket. Every property reads
 * through to the wrapped context at the moment it is called, and the WebSocket itself is reachable
 * only through the IConnection<WebSocket> interface.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.WebSockets;
using System.Security.Principal;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Protocols.Http.Communication
{
    public sealed class HttpConnection : IConnection<WebSocket>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly HttpListenerWebSocketContext _webSocketContext;

        /// <summary>
        /// The context must not be null. It is kept for the whole life of the connection and is
        /// never replaced.
        /// </summary>
        internal HttpConnection(HttpListenerWebSocketContext webSocketContext)
        {
            _webSocketContext = webSocketContext ?? throw new ArgumentNullException(nameof(webSocketContext));
        }

        public CookieCollection CookieCollection => _webSocketContext.CookieCollection;
        public NameValueCollection Headers => _webSocketContext.Headers;
        public bool IsAuthenticated => _webSocketContext.IsAuthenticated;
        public bool IsLocal => _webSocketContext.IsLocal;
        public bool IsSecureConnection => _webSocketContext.IsSecureConnection;
        public string Origin => _webSocketContext.Origin;
        public Uri RequestUri => _webSocketContext.RequestUri;
        public string SecWebSocketKey => _webSocketContext.SecWebSocketKey;
        public IEnumerable<string> SecWebSocketProtocols => _webSocketContext.SecWebSocketProtocols;
        public string SecWebSocketVersion => _webSocketContext.SecWebSocketVersion;
        public IPrincipal User => _webSocketContext.User;
        /// <summary>
        /// Explicit implementation keeps the socket off the public surface of the class, so callers
        /// get it only by way of the interface.
        /// </summary>
        WebSocket IConnection<WebSocket>.WebSocket => _webSocketContext.WebSocket;
    }
}
