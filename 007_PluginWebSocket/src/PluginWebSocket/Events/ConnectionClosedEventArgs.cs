using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when the connection has been closed.
/// </summary>
public sealed class ConnectionClosedEventArgs(bool aborted)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets a value indicating whether the connection has been aborted instead of closed with a handshake.
   /// </summary>
   public bool Aborted { get; } = aborted;

#endregion
}
