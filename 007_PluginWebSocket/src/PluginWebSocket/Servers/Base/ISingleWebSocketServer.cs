using PluginWebSocket.Events;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Base.Communication.Callbacks;

namespace PluginWebSocket.Servers.Base;

/// <summary>
///   Defines the interface for a WebSocket server that can host max. one client.
/// </summary>
public interface ISingleWebSocketServer
 : IWebSocketServer
{
#region Properties

   /// <summary>
   /// Gets or sets whether this single-client server may be reused. The contract itself places no
   /// limit on when it may be set.
   /// </summary>
   bool IsReusable { get; set; }

#endregion
}

/// <summary>
///   Defines the interface for a WebSocket server that can host max. one client.
/// </summary>
/// <typeparam name="TWebSocketClient">
///   The type of client WebSocket.
/// </typeparam>
public interface ISingleWebSocketServer<TWebSocketClient>
 : INWebSocketServer<TWebSocketClient>, ISingleWebSocketServer

{
#region Properties

   /// <summary>
   /// Gets the one client the server hosts. At most one client exists at a time.
   /// </summary>
   TWebSocketClient Client { get; }

#endregion
}

/// <summary>
///   Defines the interface for a configured WebSocket server that can host max. one client.
/// </summary>
/// <typeparam name="TConfiguration">
///   The type of configuration.
/// </typeparam>
/// <typeparam name="TRequest">
///   The type of WebSocket request.
/// </typeparam>
/// <typeparam name="TConnection">
///   The type of WebSocket connection.
/// </typeparam>
/// <typeparam name="TWebSocketClient">
///   The type of client WebSocket.
/// </typeparam>
public interface ISingleWebSocketServer<out TConfiguration, TRequest, TConnection, TWebSocketClient>
 : INWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocketClient>, ISingleWebSocketServer<TWebSocketClient>
{ }
