using System;
using System.Net.WebSockets;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when a close message has been received.
/// </summary>
public sealed class CloseReceivedEventArgs(WebSocketCloseStatus closeStatus, string? closeStatusDescription)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the received close status.
   /// </summary>
   public WebSocketCloseStatus CloseStatus { get; } = closeStatus;

   /// <summary>
   ///   Gets the received description of the close status.
   /// </summary>
   public string? CloseStatusDescription { get; } = closeStatusDescription;

#endregion
}
