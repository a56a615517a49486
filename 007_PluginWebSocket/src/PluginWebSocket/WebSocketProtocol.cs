namespace PluginWebSocket;

/// <summary>
///   Specifies the WebSocket protocol.
/// </summary>
public enum WebSocketProtocol
{
   /// <summary>
   ///   The unsecured WebSocket protocol.
   /// </summary>
   WebSocket = 0,

   /// <summary>
   ///   The secured WebSocket protocol.
   /// </summary>
   WebSocketSecure = 1
}
