using System;

using PluginWebSocket.Communication.Connections;

namespace PluginWebSocket.Communication;

/// <summary>
///   Defines the interface for a WebSocket request.
/// </summary>
/// <typeparam name="TIdentifier">
///   The type of identifier of the entity.
/// </typeparam>
/// <typeparam name="TData">
///   The type of incoming or outgoing data.
/// </typeparam>
public interface IRequest<out TIdentifier, out TData>
 : IIdentifiable<TIdentifier>
{
#region Properties

   /// <summary>
   ///   Gets the incoming data.
   /// </summary>
   TData Data { get; }

   /// <summary>
   ///   Gets an exception that has occurred while trying to send a request.
   /// </summary>
   Exception? SendException { get; }
      
   /// <summary>
   ///   Gets a value indicating whether the request requires a response or not.
   /// </summary>
   bool ResponseRequired { get; }

   /// <summary>
   ///   Gets the timeout of a request resp. response to arrive.
   /// </summary>
   TimeSpan Timeout { get; }

   /// <summary>
   ///   Gets a value indicating whether the sending of the WebSocket request
   ///   should be retried in case of an error.
   /// </summary>
   bool Retry { get; }

#endregion
}
