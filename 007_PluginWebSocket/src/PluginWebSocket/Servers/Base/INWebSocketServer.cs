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
