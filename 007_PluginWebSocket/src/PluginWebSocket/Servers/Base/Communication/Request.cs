using System;
using System.Threading;
using System.Threading.Tasks;

using Internals.Synchronization.Tasks.Extensions;

using PluginWebSocket.Servers.Common;

namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Represents a WebSocket request whose WebSocket is accepted asynchronously as a context.
/// </summary>
/// <typeparam name="TContext">
///   The type of context of an accepted WebSocket.
/// </typeparam>
/// <typeparam name="TConnection">
///   The type of WebSocket connection.
/// </typeparam>
public abstract class Request<TContext, TConnection>
 : IRequest<TConnection>
{
#region Properties

   /// <inheritdoc />
   public abstract bool IsWebSocketRequest { get; }

#endregion
#region Methods

   /// <summary>
   ///   Accepts the WebSocket of the request asynchronously.
   /// </summary>
   /// <param name="subProtocol">
   ///   The sub-protocol to accept or <c>null</c>.
   /// </param>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the receive buffer.
   /// </param>
   /// <param name="keepAliveInterval">
   ///   The keep-alive interval.
   /// </param>
   /// <returns>
   ///   A task whose result is the context of the accepted WebSocket.
   /// </returns>
   protected abstract Task<TContext> AcceptWebSocketAsync(string? subProtocol, int receiveBufferSize, TimeSpan keepAliveInterval);

   /// <summary>
   ///   Converts the context of an accepted WebSocket into a connection.
   /// </summary>
   /// <param name="asyncConnection">
   ///   The context of the accepted WebSocket.
   /// </param>
   /// <returns>
   ///   The connection.
   /// </returns>
   protected abstract TConnection ConvertContext(TContext asyncConnection);

   /// <summary>
   ///   Accepts the WebSocket within the accept timeout of the options and converts it into a connection.
   /// </summary>
   public TConnection AcceptWebSocket(RequestOptions requestOptions, CancellationToken cancellationToken)
   {
      requestOptions.ThrowIfNull();

      using var acceptTask = AcceptWebSocketAsync(requestOptions.SubProtocol, requestOptions.ReceiveBufferSize, requestOptions.KeepAliveInterval);
      acceptTask.WaitForCompletionAndCheckStatus(requestOptions.AcceptTimeout, cancellationToken);
      return ConvertContext(acceptTask.Result);
   }

#endregion
}
