using System;

namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Defines the interface for a WebSocket listener.
/// </summary>
/// <typeparam name="TConfiguration">
///   The type of configuration.
/// </typeparam>
/// <typeparam name="TRequest">
///   The type of WebSocket request.
/// </typeparam>
public interface IListener<out TConfiguration, out TRequest>
 : IConfigurable<TConfiguration>
{
#region Properties

   /// <summary>
   ///   Gets a value indicating whether the WebSocket server is listening or not.
   /// </summary>
   bool IsListening { get; }

#endregion
#region Methods

   /// <summary>
   ///   Starts the WebSocket server to listen.
   /// </summary>
   void Start();

   /// <summary>
   ///   Stops the WebSocket server listening.
   /// </summary>
   void Stop();

   /// <summary>
   ///   Closes the WebSocket server.
   /// </summary>
   void Close();

   /// <summary>
   ///   Aborts the WebSocket server.
   /// </summary>
   void Abort();

   /// <summary>
   ///   Begins retrieving an incoming WebSocket request.
   /// </summary>
   /// <param name="callback">
   ///   The callback that is called when a WebSocket request arrived.
   /// </param>
   /// <param name="state">
   ///   The usage-dependent state data.
   /// </param>
   /// <returns>
   ///   The asynchronous query result that represents the asynchronous retrieve operation.
   /// </returns>
   IAsyncResult BeginRetrieveRequest(AsyncCallback callback, object? state);

   /// <summary>
   ///   Ends retrieving an incoming WebSocket request.
   /// </summary>
   /// <param name="asyncResult">
   ///   The asynchronous result.
   /// </param>
   /// <returns>
   ///   The incoming WebSocket request.
   /// </returns>
   TRequest EndRetrieveRequest(IAsyncResult asyncResult);

#endregion
}
