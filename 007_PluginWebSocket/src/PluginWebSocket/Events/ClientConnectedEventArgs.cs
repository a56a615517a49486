using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when a client has been connected.
/// </summary>
/// <typeparam name="TWebSocketClient">
///   The type of client WebSocket.
/// </typeparam>
public sealed class ClientConnectedEventArgs<TWebSocketClient>(TWebSocketClient client)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the connected client.
   /// </summary>
   public TWebSocketClient Client { get; } = client;

#endregion
}
