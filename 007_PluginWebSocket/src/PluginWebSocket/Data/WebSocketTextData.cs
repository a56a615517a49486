namespace PluginWebSocket.Data;

/// <summary>
///   Represents a text message received over a WebSocket.
/// </summary>
public sealed class WebSocketTextData(string message)
{
#region Properties

   /// <summary>
   ///   Gets the received message.
   /// </summary>
   public string Message { get; } = message;

#endregion
}
