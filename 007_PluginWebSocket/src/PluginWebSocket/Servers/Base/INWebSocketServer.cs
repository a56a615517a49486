using System;

using PluginWebSocket.Events;

namespace PluginWebSocket.Servers.Base;

/// <summary>
///   Provides the interface for a N WebSocket server.
/// </summary>
/// <typeparam name="TWebSocketClient">
///   The type of client WebSocket.
/// </typeparam>
public interface INWebSocketServer<TWebSocketClient> : IWebSocketServer
{
#region Events

   /// <summary>
   ///   Occurs when a client has been connected.
   /// </summary>
   event EventHandler<ClientConnectedEventArgs<TWebSocketClient>> ClientConnected;

#endregion
}

/// <summary>
///   Provides the interface for a configured N WebSocket server.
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
public interface INWebSocketServer<out TConfiguration, TRequest, TConnection, TWebSocketClient>
 : IWebSocketServer<TConfiguration, TRequest, TConnection>, INWebSocketServer<TWebSocketClient>
{ }
