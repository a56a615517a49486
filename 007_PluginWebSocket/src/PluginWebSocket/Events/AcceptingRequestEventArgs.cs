using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when a WebSocket request is about to be accepted.
/// </summary>
/// <typeparam name="TRequest">
///   The type of WebSocket request.
/// </typeparam>
public sealed class AcceptingRequestEventArgs<TRequest>(TRequest request)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the request to accept.
   /// </summary>
   public TRequest Request { get; } = request;

#endregion
}
