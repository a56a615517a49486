namespace PluginWebSocket.Communication.Exceptions;

/// <summary>
///   Represents an error while communicating over a WebSocket connection, e.g. a response that no request awaits.
/// </summary>
/// <typeparam name="TIdentifier">
///   The type of identifier of the entity.
/// </typeparam>
public class CommunicationException<TIdentifier>
 : ConnectionException
{
#region (De)Constructors

   /// <summary>
   ///   Initializes a new instance of the <see cref="CommunicationException{TIdentifier}" /> class.
   /// </summary>
   /// <param name="message">
   ///   The message that describes the error.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint of the connection or <c>null</c> if the connection has never been connected.
   /// </param>
   /// <param name="entity">
   ///   The entity the error is about, or <c>null</c>.
   /// </param>
   public CommunicationException(string message, WebSocketEndpoint? endpoint, IIdentifiable<TIdentifier>? entity)
    : base(message, endpoint) =>
      Entity = entity;

#endregion
#region Properties

   /// <summary>
   ///   Gets the entity the error is about, or <c>null</c>.
   /// </summary>
   public IIdentifiable<TIdentifier>? Entity { get; }

#endregion
}
