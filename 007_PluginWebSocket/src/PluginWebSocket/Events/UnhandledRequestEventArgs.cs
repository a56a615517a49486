using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when an incoming request is not a WebSocket request.
/// </summary>
/// <typeparam name="TRequest">
///   The type of request.
/// </typeparam>
public sealed class UnhandledRequestEventArgs<TRequest>(TRequest request)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the unhandled request.
   /// </summary>
   public TRequest Request { get; } = request;

#endregion
}
