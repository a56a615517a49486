using System;

namespace PluginWebSocket.Communication.Exceptions;

/// <summary>
///   Represents an error of a WebSocket connection.
/// </summary>
public class ConnectionException
 : Exception
{
#region (De)Constructors

   /// <summary>
   ///   Initializes a new instance of the <see cref="ConnectionException" /> class.
   /// </summary>
   /// <param name="message">
   ///   The message that describes the error.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint of the connection or <c>null</c> if the connection has never been connected.
   /// </param>
   public ConnectionException(string message, WebSocketEndpoint? endpoint)
    : base(message) =>
      Endpoint = endpoint;

#endregion
#region Properties

   /// <summary>
   ///   Gets the endpoint of the connection or <c>null</c> if the connection has never been connected.
   /// </summary>
   public WebSocketEndpoint? Endpoint { get; }

#endregion
}
