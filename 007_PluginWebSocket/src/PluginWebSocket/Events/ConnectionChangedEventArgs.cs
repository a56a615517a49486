using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when the connection has changed, e.g. during keep-alive checking.
/// </summary>
public sealed class ConnectionChangedEventArgs(bool isAlive)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets a value indicating whether the connection is alive.
   /// </summary>
   public bool IsAlive { get; } = isAlive;

#endregion
}
