using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using PluginWebSocket.Clients.Common;
using PluginWebSocket.Events;

using IKeepAliveConfigurator = PluginWebSocket.Servers.Base.Communication.IKeepAliveConfigurator;

namespace PluginWebSocket.Clients;

/// <summary>
///   Defines the interface for a client WebSocket that implements a WebSocket protocol.
/// </summary>
public interface IWebSocketClient
 : IAsyncDisposable, IDisposable
{
   /// <summary>
   ///   Gets or sets the way how a connection to a WebSocket client from the WebSocket server is closed
   ///   in case the client has been receiving data from the WebSocket sever.
   /// </summary>
   WebSocketCloseMode CloseMode { get; set; }

   /// <summary>
   ///   Gets the endpoint of the WebSocket client.
   /// </summary>
   /// <remarks>
   ///   If the value is <c>null</c>, the WebSocket has never been connected.
   /// </remarks>
   WebSocketEndpoint? Endpoint { get; }

   /// <summary>
   ///   Gets a value indicating whether the WebSocket client receives data or not.
   /// </summary>
   /// <remarks>
   ///   The method <see cref="ReceiveDataAsync()" /> tries to lock the connection exclusively for receiving data
   ///   until it gets canceled by a call to <see cref="CancelReceiveDataAsync()" />.
   ///   Therefore, explicit cancelation of receiving data might not be required.
   /// </remarks>
   bool ReceivesData { get; }

   /// <summary>
   ///   Gets the WebSocket client options.
   /// </summary>
   ClientWebSocketOptions Options { get; }

   /// <summary>
   ///   Gets the WebSocket close status.
   /// </summary>
   WebSocketCloseStatus? CloseStatus { get; }

   /// <summary>
   ///   Gets the description of the WebSocket close status.
   /// </summary>
   string? CloseStatusDescription { get; }

   /// <summary>
   ///   Gets the state of the WebSocket client.
   /// </summary>
   WebSocketState State { get; }

   /// <summary>
   ///   Gets the WebSocket sub-protocol of the client when a successful connection has been established;
   ///   otherwise, it returns an empty string.
   /// </summary>
   /// <remarks>
   ///   If the requested sub-protocols do not match the supported sub-protocols on the server,
   ///   the server can return an empty string and the WebSocket connection will still be negotiated successfully.
   /// </remarks>
   string? SubProtocol { get; }

   /// <summary>
   /// Gets the keep-alive configurator of the client.
   /// </summary>
   IKeepAliveConfigurator KeepAliveConfigurator { get; }
   
   /// <summary>
   ///   Gets a value indicating whether the WebSocket client is disposed or not.
   /// </summary>
   bool IsDisposed { get; }

   /// <summary>
   ///   Occurs when a message has been received.
   /// </summary>
   event Func<object, MessageReceivedEventArgs, Task> MessageReceivedAsync;

   /// <summary>
   ///   Occurs when data has been received.
   /// </summary>
   event Func<object, BytesReceivedEventArgs, Task> BytesReceivedAsync;

   /// <summary>
   ///   Occurs when a close message has been received.
   /// </summary>
   event Func<object, CloseReceivedEventArgs, Task> CloseReceivedAsync;

   /// <summary>
   ///   Occurs when the connection has been closed.
   /// </summary>
   event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;

   /// <summary>
   /// Occurs when the WebSocket server connection changed e.g. during keep-alive checking.
   /// </summary>
   event Func<object, ConnectionChangedEventArgs, bool?> ConnectionChanged;
   
   /// <summary>
   ///   Occurs when <see cref="ReceiveDataAsync()" /> has completed its task.
   /// </summary>
   event EventHandler<ReceiveDataCompletedEventArgs> ReceiveDataCompleted;

   /// <summary>
   ///   Occurs when an error occurred e.g. during receiving data.
   /// </summary>
   event EventHandler<ErrorEventArgs> Error;

   /// <summary>
   /// Occurs, when the WebSocket client is disposed.
   /// </summary>
   event EventHandler Disposed;
   
   /// <summary>
   ///   Connects to a WebSocket server.
   /// </summary>
   /// <param name="endpoint">
   ///   The endpoint of the WebSocket to connect to.
   /// </param>
   /// <param name="cancellationToken">
   ///   The connect cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the connect operation.
   /// </returns>
   Task ConnectAsync(WebSocketEndpoint endpoint, CancellationToken cancellationToken);

   /// <summary>
   ///   Connects to a WebSocket server.
   /// </summary>
   /// <param name="endpoint">
   ///   The endpoint of the WebSocket to connect to.
   /// </param>
   /// <returns>
   ///   A task that represents the connect operation.
   /// </returns>
   Task ConnectAsync(WebSocketEndpoint endpoint);

   /// <summary>
   ///   Aborts the connection of a WebSocket to a peer.
   /// </summary>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous abort operation.
   /// </returns>
   Task AbortAsync(CancellationToken cancellationToken);

   /// <summary>
   ///   Aborts the connection of a WebSocket to a peer.
   /// </summary>
   /// <returns>
   ///   A task that represents the asynchronous abort operation.
   /// </returns>
   Task AbortAsync();

   /// <summary>
   ///   Closes the connection of a WebSocket to a peer.
   /// </summary>
   /// <param name="closeStatus">
   ///   The WebSocket close status.
   /// </param>
   /// <param name="closeStatusDescription">
   ///   The description of the close status to send.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous close operation.
   /// </returns>
   Task CloseAsync(WebSocketCloseStatus closeStatus, string? closeStatusDescription, CancellationToken cancellationToken);

   /// <summary>
   ///   Closes the connection of a WebSocket to a peer.
   /// </summary>
   /// <param name="closeStatus">
   ///   The WebSocket close status.
   /// </param>
   /// <param name="closeStatusDescription">
   ///   The description of the close status to send.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous close operation.
   /// </returns>
   Task CloseAsync(WebSocketCloseStatus closeStatus, string? closeStatusDescription);

   /// <summary>
   ///   Sends data of a fragment asynchronously over a WebSocket.
   /// </summary>
   /// <param name="bytes">
   ///   The binary data to send.
   ///   </param>
   /// <param name="lockCancellationToken">
   ///   The lock cancellation token.
   /// </param>
   /// <param name="sendCancellationToken">
   ///   The send cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The method assumes that all the bytes specified by <paramref name="bytes" /> are binary data.
   /// </remarks>
   Task SendDataAsync(byte[] bytes, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken);

   /// <summary>
   ///   Sends data of a fragment asynchronously over a WebSocket.
   /// </summary>
   /// <param name="bytes">
   ///   The binary data to send.
   ///   </param>
   /// <param name="cancellationToken">
   ///   The cancellation token used for cancelling the data lock and sending.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The method assumes that all the bytes specified by <paramref name="bytes" /> are binary data.
   /// </remarks>
   Task SendDataAsync(byte[] bytes, CancellationToken cancellationToken);

   /// <summary>
   ///   Sends data of a fragment asynchronously over a WebSocket.
   /// </summary>
   /// <param name="bytes">
   ///   The binary data to send.
   ///   </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The method assumes that all the bytes specified by <paramref name="bytes" /> are binary data.
   /// </remarks>
   Task SendDataAsync(byte[] bytes);

   /// <summary>
   ///   Sends message data of a fragment asynchronously over a WebSocket.
   /// </summary>
   /// <param name="message">
   ///   The message to send.
   ///   </param>
   /// <param name="lockCancellationToken">
   ///   The lock cancellation token.
   /// </param>
   /// <param name="sendCancellationToken">
   ///   The send cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   Task SendDataAsync(string message, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken);

   /// <summary>
   ///   Sends message data of a fragment asynchronously over a WebSocket.
   /// </summary>
   /// <param name="message">
   ///   The message to send.
   ///   </param>
   /// <param name="cancellationToken">
   ///   The cancellation token used for cancelling the data lock and sending.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   Task SendDataAsync(string message, CancellationToken cancellationToken);

   /// <summary>
   ///   Sends message data of a fragment asynchronously over a WebSocket.
   /// </summary>
   /// <param name="message">
   ///   The message to send.
   ///   </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   Task SendDataAsync(string message);

   // ReSharper disable InvalidXmldocComment

   /// <summary>
   ///   Receives data fragments of a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the buffer into which bytes are received.
   ///   </param>
   /// <param name="closeConnectionCancellationTokenCreator">
   ///   The connection close cancellation token creator.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// </returns>
   Task ReceiveDataAsync(int receiveBufferSize, Func<CancellationToken> closeConnectionCancellationTokenCreator, CancellationToken cancellationToken);
   // ReSharper restore InvalidXmldocComment

   // ReSharper disable InvalidXmldocComment

   /// <summary>
   ///   Receives data fragments of a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the buffer into which bytes are received.
   ///   </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// </returns>
   Task ReceiveDataAsync(int receiveBufferSize);
   // ReSharper restore InvalidXmldocComment

   // ReSharper disable InvalidXmldocComment

   /// <summary>
   ///   Receives data fragments of a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="closeConnectionCancellationTokenCreator">
   ///   The connection close cancellation token creator.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// </returns>
   /// <remarks>
   ///   The buffer size is 16KB.
   /// </remarks>
   Task ReceiveDataAsync(Func<CancellationToken> closeConnectionCancellationTokenCreator, CancellationToken cancellationToken);
   // ReSharper restore InvalidXmldocComment

   // ReSharper disable InvalidXmldocComment

   /// <summary>
   ///   Receives data fragments of a message asynchronously over a WebSocket.
   /// </summary>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// </returns>
   /// <remarks>
   ///   The buffer size is 16KB.
   /// </remarks>
   Task ReceiveDataAsync();
   // ReSharper restore InvalidXmldocComment
   
   /// <summary>
   ///   Cancels a receive data task asynchronously over a WebSocket.
   /// </summary>
   Task CancelReceiveDataAsync();
   
   /// <summary>
   /// Checks whether the client is alive or not. 
   /// </summary>
   /// <param name="cancellationToken">
   /// The cancellation token used to cancel the task.
   /// </param>
   /// <returns>
   /// <c>true</c>, if the client is alive, <c>false</c> otherwise.
   /// </returns>
   bool CheckAlive(CancellationToken cancellationToken);
   
   /// <summary>
   /// Checks whether the client is alive or not. 
   /// </summary>
   /// <returns>
   /// <c>true</c>, if the client is alive, <c>false</c> otherwise.
   /// </returns>
   bool CheckAlive();
   
   /// <summary>
   /// This is the asynchronous counterpart of IsDisposed. It lets callers await the disposed state
   /// instead of reading it directly. Implementations may need to synchronize with a disposal that
   /// is still in progress.
   /// </summary>
   Task<bool> IsDisposedAsync();
}

/// <summary>
///   Defines the interface of a client WebSocket that implements a WebSocket protocol.
/// </summary>
/// <typeparam name="TWebSocket">
///   The type of WebSocket.
/// </typeparam>
public interface IWebSocketClient<out TWebSocket>
 : IWebSocketClient
{
   /// <summary>
   ///   Gets the WebSocket of the client.
   /// </summary>
   TWebSocket WebSocket { get; }
}
