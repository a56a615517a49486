namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Defines the interface for a connection.
/// </summary>
/// <typeparam name="TWebSocket">
///   The type of WebSocket.
/// </typeparam>
public interface IConnection<out TWebSocket>
{
#region Properties

   /// <summary>
   ///   Gets the associated WebSocket.
   /// </summary>
   TWebSocket WebSocket { get; }

#endregion
}
