using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using Internals.Synchronization.Tasks.Extensions;

namespace PluginWebSocket.Clients.Extensions;

/// <summary>
///   Provides extension methods for <see cref="ClientWebSocket" />.
/// </summary>
public static class ClientWebSocketExtensions
{
#region Methods

   /// <summary>
   ///   Connects a client WebSocket to a target.
   /// </summary>
   /// <param name="webSocket">
   ///   The client WebSocket that should connect to the target.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint to connect to.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the connection operation.
   /// </returns>
   public static async Task ConnectAsync(this ClientWebSocket webSocket, WebSocketEndpoint endpoint, CancellationToken cancellationToken)
   {
      // Only the socket is checked here. The endpoint's string form must parse as an absolute URI,
      // or the Uri constructor throws before any connection attempt.
      ArgumentNullExceptionExtensions.ThrowIfNull(webSocket, nameof(webSocket));

      using Task task = webSocket.ConnectAsync(new Uri(endpoint.ToString()), cancellationToken);

      // The connect task is awaited before the using scope ends, so it is disposed only after it
      // has completed. Any connect failure or cancellation surfaces here.
      await task.GetAwaitable();
   }

   /// <summary>
   ///   Connects a client WebSocket to a target.
   /// </summary>
   /// <param name="webSocket">
   ///   The client WebSocket that should connect to the target.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint to connect to.
   /// </param>
   /// <returns>
   ///   A task that represents the connection operation.
   /// </returns>
   public static Task ConnectAsync(this ClientWebSocket webSocket, WebSocketEndpoint endpoint) =>
      ConnectAsync(webSocket, endpoint, CancellationToken.None);

   /// <summary>
   ///   Connects a client WebSocket to a target.
   /// </summary>
   /// <param name="webSocket">
   ///   The client WebSocket that should connect to the target.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint to connect to.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   public static void Connect(this ClientWebSocket webSocket, WebSocketEndpoint endpoint, CancellationToken cancellationToken)
   {
      using Task task = ConnectAsync(webSocket, endpoint, cancellationToken);

      // This blocks the calling thread until the asynchronous connect finishes. The task is
      // disposed only after the wait returns.
      task.WaitForCompletionAndCheckStatus(cancellationToken);
   }

   /// <summary>
   ///   Connects a client WebSocket to a target.
   /// </summary>
   /// <param name="webSocket">
   ///   The client WebSocket that should connect to the target.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint to connect to.
   /// </param>
   public static void Connect(this ClientWebSocket webSocket, WebSocketEndpoint endpoint) =>
      webSocket.Connect(endpoint, CancellationToken.None);

#endregion
}
