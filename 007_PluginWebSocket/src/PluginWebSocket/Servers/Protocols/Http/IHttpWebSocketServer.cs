using System.Net.WebSockets;

using PluginWebSocket.Clients;
using PluginWebSocket.Servers.Base;
using PluginWebSocket.Servers.Protocols.Http.Communication;

namespace PluginWebSocket.Servers.Protocols.Http;

/// <summary>
///   Defines the interface for an HTTP WebSocket server.
/// </summary>
public interface IHttpWebSocketServer
 : INWebSocketServer<HttpConfiguration, HttpRequest, HttpConnection, WebSocketClient<WebSocket>>
{ }
