using System;
using System.Threading.Tasks;

using PluginWebSocket.Events;

using ErrorEventArgs = PluginWebSocket.Events.ErrorEventArgs;

namespace PluginWebSocket.Servers.Base;

/// <summary>
///   Defines the interface for a WebSocket server.
/// </summary>
public interface IWebSocketServer
 : IAsyncDisposable, IDisposable
{
#region Properties

   /// <summary>
   /// Gets or sets whether disposing the server aborts the connections instead of closing them.
   /// </summary>
   bool AbortOnDispose { get; set; }

   /// <summary>
   ///   Gets a value indicating whether the WebSocket server has been started or not.
   /// </summary>
   bool IsStarted { get; }
   
   /// <summary>
   /// Gets a value indicating whether the WebSocket server is disposed or not.
   /// </summary>
   bool IsDisposed { get; }
   
#endregion
#region Events
   
   /// <summary>
   ///   Occurs when an error occurred e.g. during receiving data.
   /// </summary>
   event EventHandler<ErrorEventArgs> Error;

#endregion
#region Methods

   /// <summary>
   ///   Starts the WebSocket server.
   /// </summary>
   /// <returns>
   ///   A task that represents the asynchronous start operation.
   /// </returns>
   Task StartAsync();
   
   /// <summary>
   ///   Stops the WebSocket server.
   /// </summary>
   /// <returns>
   ///   A task that represents the asynchronous stop operation.
   /// </returns>
   Task StopAsync();
   
   /// <summary>
   /// This is the asynchronous counterpart of IsDisposed, so callers can await the disposed state.
   /// </summary>
   Task<bool> IsDisposedAsync();
   
#endregion
}

/// <summary>
///   Defines the interface for a WebSocket server.
/// </summary>
/// <typeparam name="TRequest">
///   The type of WebSocket request.
/// </typeparam>
/// <typeparam name="TConnection">
///   The type of WebSocket connection.
/// </typeparam>
public interface IWebSocketServer<TRequest, TConnection>
 : IWebSocketServer
{
#region Events

   /// <summary>
   ///   Occurs when an unhandled incoming request has been detected.
   /// </summary>
   event EventHandler<UnhandledRequestEventArgs<TRequest>> UnhandledRequest;

   /// <summary>
   /// The handler's return value decides the request options. A multicast Func delegate returns
   /// only the last subscriber's result, so multiple handlers override each other.
   /// </summary>
   event Func<object, AcceptingRequestEventArgs<TRequest>, Servers.Common.RequestOptions> AcceptingRequest;
   
   /// <summary>
   ///   Occurs when a WebSocket connection has been accepted.
   /// </summary>
   event EventHandler<AcceptedConnectionEventArgs<TConnection>> AcceptedConnection;

#endregion
}

/// <summary>
///   Defines the interface for a configured WebSocket server.
/// </summary>
/// <typeparam name="TConfiguration">
///   The type of configuration.
/// </typeparam>
/// <typeparam name="TRequest">
///   The type of WebSocket request.
/// </typeparam>
/// <typeparam name="TConnection">
///   The type of WebSocket connection.
/// </typeparam>
public interface IWebSocketServer<out TConfiguration, TRequest, TConnection>
 : IWebSocketServer<TRequest, TConnection>, Communication.IConfigurable<TConfiguration>
{ }
