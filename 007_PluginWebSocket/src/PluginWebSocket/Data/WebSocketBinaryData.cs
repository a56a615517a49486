namespace PluginWebSocket.Data;

/// <summary>
///   Represents binary data received over a WebSocket.
/// </summary>
public sealed class WebSocketBinaryData(byte[] bytes)
{
#region Properties

   /// <summary>
   ///   Gets the received bytes.
   /// </summary>
   public byte[] Bytes { get; } = bytes;

#endregion
}
