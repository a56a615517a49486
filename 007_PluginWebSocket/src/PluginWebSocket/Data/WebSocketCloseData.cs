using System.Net.WebSockets;

namespace PluginWebSocket.Data;

/// <summary>
///   Represents a close message received over a WebSocket.
/// </summary>
public sealed class WebSocketCloseData(WebSocketCloseStatus closeStatus, string? closeStatusDescription)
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
