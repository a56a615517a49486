namespace PluginWebSocket.Clients.Common;

/// <summary>
///   Specifies the mode how to close a connection in the case the
///   WebSocket connection is used for receiving data.
/// </summary>
public enum WebSocketCloseMode
{
   /// <summary>
   ///   No close mode.
   /// </summary>
   None = 0,

   /// <summary>
   ///   Abort mode for closing the connection.
   /// </summary>
   Abort,

   /// <summary>
   ///   Close mode for closing the connection.
   /// </summary>
   Close
}
