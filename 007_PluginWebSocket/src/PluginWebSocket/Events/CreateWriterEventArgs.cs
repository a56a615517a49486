using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that asks for a writer of the diagnostic information of a new client.
/// </summary>
/// <typeparam name="TWebSocket">
///   The type of WebSocket.
/// </typeparam>
public sealed class CreateWriterEventArgs<TWebSocket>(TWebSocket webSocket)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the WebSocket of the new client.
   /// </summary>
   public TWebSocket WebSocket { get; } = webSocket;

#endregion
}
