using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when a WebSocket connection has been accepted.
/// </summary>
/// <typeparam name="TConnection">
///   The type of WebSocket connection.
/// </typeparam>
public sealed class AcceptedConnectionEventArgs<TConnection>(TConnection connection)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the accepted connection.
   /// </summary>
   public TConnection Connection { get; } = connection;

#endregion
}
