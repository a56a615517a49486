using System.Threading;

using PluginWebSocket.Servers.Common;

namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Defines the interface for a WebSocket request.
/// </summary>
/// <typeparam name="TConnection">
///   The type of WebSocket connection.
/// </typeparam>
public interface IRequest<out TConnection>
{
#region Properties

   /// <summary>
   ///   Gets a value indicating whether the request is a WebSocket request or not.
   /// </summary>
   bool IsWebSocketRequest { get; }

#endregion
#region Methods

   /// <summary>
   ///   Accepts a connection carrying a WebSocket.
   /// </summary>
   /// <param name="cancellationToken">
   ///   The accept cancellation token.
   ///   </param>
   /// <param name="requestOptions">
   ///   The request options.
   /// </param>
   /// <returns>
   ///   The accepted WebSocket connection.
   /// </returns>
   TConnection AcceptWebSocket(RequestOptions requestOptions, CancellationToken cancellationToken);

#endregion
}
