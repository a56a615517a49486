/*
 * Shared client factory for both HTTP servers: a null writer gives a plain WebSocketClient, and
 * any writer gives a DiagnosticWebSocketClient that receives it.
 */
using System.Net.WebSockets;
using PluginWebSocket.Clients;

namespace PluginWebSocket.Servers.Protocols.Http
{
    internal static class HttpWebSocketServer
    {
        public static WebSocketClient<WebSocket> CreateClient(WebSocket webSocket, WebSocketEndpoint endpoint, System.IO.TextWriter? writer)
        {
            return writer == null ? new WebSocketClient<WebSocket>(webSocket, endpoint, null)
                : new DiagnosticWebSocketClient<WebSocket>(webSocket, endpoint, writer);
        }
    }
}
