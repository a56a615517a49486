using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Internals.Disposal;
using Internals.Events.Extensions;
using Internals.Runtime;
using Internals.Synchronization.Properties;
using Internals.Synchronization.Properties.Concurrent.Threading;
using Internals.Synchronization.Tasks.Extensions;
using Microsoft.VisualStudio.Threading;
using PluginWebSocket.Clients.Common;
using PluginWebSocket.Clients.Extensions;
using PluginWebSocket.Data;
using PluginWebSocket.Events;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Base.Communication.Callbacks;

namespace PluginWebSocket.Clients;

/// <summary>
/// Represents a WebSocket client.
/// </summary>
/// <typeparam name="TWebSocket">The type of the <see cref="WebSocket"/>.</typeparam>
public partial class WebSocketClient<TWebSocket> : IWebSocketClient<TWebSocket> where TWebSocket : WebSocket
{
    #region Public types

    /// <summary>
    /// Occurs when a message has been received.
    /// </summary>
    public event Func<object?, MessageReceivedEventArgs, Task>? MessageReceivedAsync;

    /// <summary>
    /// Occurs when bytes have been received.
    /// </summary>
    public event Func<object?, BytesReceivedEventArgs, Task>? BytesReceivedAsync;

    /// <summary>
    /// Occurs when close has been received.
    /// </summary>
    public event Func<object?, CloseReceivedEventArgs, Task>? CloseReceivedAsync;

    /// <summary>
    /// Occurs when the connection has closed.
    /// </summary>
    public event EventHandler<ConnectionClosedEventArgs>? ConnectionClosed;

    /// <summary>
    /// Occurs when the connection has changed.
    /// </summary>
    public event Func<object?, ConnectionChangedEventArgs, bool?>? ConnectionChanged;

    /// <summary>
    /// Occurs when receiving data has completed.
    /// </summary>
    public event EventHandler<ReceiveDataCompletedEventArgs>? ReceiveDataCompleted;

    /// <summary>
    /// Occurs when an error has raised.
    /// </summary>
    public event EventHandler<ErrorEventArgs>? Error;

    /// <summary>
    /// Occurs when the client has been disposed.
    /// </summary>
    public event EventHandler? Disposed;

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the <see cref="WebSocket"/> of the client.
    /// </summary>
    public TWebSocket WebSocket { get; }

    /// <summary>
    /// Gets the endpoint of the client.
    /// </summary>
    public WebSocketEndpoint? Endpoint { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the client receives data.
    /// </summary>
    public bool ReceivesData => WebSocket.CanReceiveData() && _receiveDataTask is { IsCompleted: false };

    /// <summary>
    /// Gets the options of the underlying <see cref="ClientWebSocket"/> or null if <see cref="WebSocket"/> is not an instance of <see cref="ClientWebSocket"/>.
    /// </summary>
    public ClientWebSocketOptions? Options => (WebSocket as ClientWebSocket)?.Options;

    /// <summary>
    /// Gets the close status of the client.
    /// </summary>
    public WebSocketCloseStatus? CloseStatus => WebSocket.CloseStatus;

    /// <summary>
    /// Gets the close status description of the client.
    /// </summary>
    public string? CloseStatusDescription => WebSocket.CloseStatusDescription;

    /// <summary>
    /// Gets the state of the client.
    /// </summary>
    public WebSocketState State => WebSocket.State;

    /// <summary>
    /// Gets the sub-protocol of the client.
    /// </summary>
    public string? SubProtocol => WebSocket.SubProtocol;

    /// <summary>
    /// Gets or sets the mode the client closes a connection.
    /// </summary>
    public virtual WebSocketCloseMode CloseMode { get; set; } = WebSocketCloseMode.Close;

    /// <summary>
    /// Gets the keep-alive configurator of the client or null if no keep-alives are configured.
    /// </summary>
    public IKeepAliveConfigurator? KeepAliveConfigurator => _client as IKeepAliveProvider;

    #endregion

    #region Public methods

    /// <summary>
    /// Connects the underlying <see cref="ClientWebSocket"/> if <see cref="WebSocket"/> is an instance of <see cref="ClientWebSocket"/>.
    /// </summary>
    /// <param name="endpoint">The <see cref="WebSocketEndpoint"/> to connect to.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    public virtual async Task ConnectAsync(WebSocketEndpoint endpoint, CancellationToken cancellationToken)
    {
        // Only a ClientWebSocket can initiate a connection. Server-side sockets arrive already
        // connected and are passed in together with their endpoint.
        if (WebSocket is not ClientWebSocket webSocket)
        {
            throw new InvalidOperationException($"Cannot connect to '{endpoint}' because an instance of type '{WebSocket.GetType()}' cannot be converted to an instance of type '{typeof(ClientWebSocket)}'.");
        }

        // The semaphore lets only one connect run at a time, so two concurrent calls cannot both
        // pass the Endpoint check.
        using var enterTask = _endpointLock.EnterAsync(cancellationToken);
        using (await enterTask.GetAwaitable())
        {
            if (Endpoint.HasValue)
            {
                throw new InvalidOperationException("WebSocket is already connected.");
            }
            using (var connectTask = webSocket.ConnectAsync(endpoint, cancellationToken))
            {
                await connectTask.GetAwaitable();
            }
            // Endpoint is set only after a successful connect. If the connect fails or is
            // canceled, Endpoint stays null.
            Endpoint = endpoint;
        }
    }

    /// <summary>
    /// Connects the underlying <see cref="ClientWebSocket"/> if <see cref="WebSocket"/> is an instance of <see cref="ClientWebSocket"/>.
    /// </summary>
    /// <param name="endpoint">The <see cref="WebSocketEndpoint"/> to connect to.</param>
    public Task ConnectAsync(WebSocketEndpoint endpoint) => ConnectAsync(endpoint, CancellationToken.None);

    /// <summary>
    /// Aborts the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    /// <remarks>
    /// Call this method to close the underlying <see cref="WebSocket"/> and end the data transfer. Note that this method
    /// does NOT perform a close handshake with the other party. Thus, a close confirmation is NOT received after this
    /// method has been called.
    /// </remarks>
    public virtual async Task AbortAsync(CancellationToken cancellationToken)
    {
        // The exception is held back so that Closed(true) runs and ConnectionClosed is raised even
        // when taking a lock or aborting fails. It is then rethrown with its original stack trace.
        Exception? exceptionToThrow = null;
        try
        {
            // The read lock on the socket makes disposal, which takes the write lock, wait until
            // the abort has finished. The send lock keeps the abort from cutting into a frame that
            // is being sent.
            await using var readLock = await _webSocketLock.ReadLockAsync(cancellationToken);
            using var enterTask = _sendDataLock.EnterAsync(cancellationToken);
            using var sendLock = await enterTask.GetAwaitable();
            WebSocket.Abort();
        }
        catch (Exception exception)
        {
            exceptionToThrow = exception;
        }
        finally
        {
            // Aborting always reports the connection as aborted. Closed raises ConnectionClosed at
            // most once, so a later close or dispose does not report it again.
            Closed(true);
            if (exceptionToThrow is not null)
            {
                ExceptionDispatchInfo.Capture(exceptionToThrow).Throw();
            }
        }
    }

    /// <summary>
    /// Aborts the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <remarks>
    /// Call this method to close the underlying <see cref="WebSocket"/> and end the data transfer. Note that this method
    /// does NOT perform a close handshake with the other party. Thus, a close confirmation is NOT received after this
    /// method has been called.
    /// </remarks>
    public Task AbortAsync() => AbortAsync(CancellationToken.None);

    /// <summary>
    /// Closes the underlying <see cref="WebSocket"/> with a close handshake.
    /// </summary>
    /// <param name="closeStatus">The <see cref="WebSocketCloseStatus"/> to close the underlying <see cref="WebSocket"/> with.</param>
    /// <param name="closeStatusDescription">The close status description to close the underlying <see cref="WebSocket"/> description with.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    /// <remarks>
    /// Call this method to close the underlying <see cref="WebSocket"/> with a close handshake and end the data transfer. Note that this method
    /// performs a close handshake and that a close confirmation is received if receiving data has been completed successfully after this method has
    /// been called. If no data is received, this method throws an exception as the underlying <c><see cref="WebSocket"/>.CloseAsync(...)</c> method
    /// would otherwise never complete (as it waits for a close confirmation).
    /// </remarks>
    public virtual async Task CloseAsync(WebSocketCloseStatus closeStatus, string? closeStatusDescription, CancellationToken cancellationToken)
    {
        // The cancellation read lock is held across the ReceivesData check and the close. Because
        // of this, the token source cannot be replaced or canceled under write lock in between.
        await using var readLock = await _cancellationLock.ReadLockAsync(cancellationToken);
        // A close handshake only completes once the receive loop reads the peer's confirmation.
        // Without a running loop, CloseAsync would wait forever, so it fails fast instead.
        if (!ReceivesData)
        {
            throw new InvalidOperationException("Cannot close the underlying WebSocket connection with a close handshake if no data is received.");
        }
        using var closeTask = CloseCoreAsync(closeStatus, closeStatusDescription, cancellationToken);
        await closeTask.GetAwaitable();
    }

    /// <summary>
    /// Closes the underlying <see cref="WebSocket"/> with a close handshake.
    /// </summary>
    /// <param name="closeStatus">The <see cref="WebSocketCloseStatus"/> to close the underlying <see cref="WebSocket"/> with.</param>
    /// <param name="closeStatusDescription">The close status description to close the underlying <see cref="WebSocket"/> description with.</param>
    /// <remarks>
    /// Call this method to close the underlying <see cref="WebSocket"/> with a close handshake and end the data transfer. Note that this method
    /// performs a close handshake and that a close confirmation is received if receiving data has been completed successfully after this method has
    /// been called. If no data is received, this method throws an exception as the underlying <c><see cref="WebSocket"/>.CloseAsync(...)</c> method
    /// would otherwise never complete (as it waits for a close confirmation).
    /// </remarks>
    public Task CloseAsync(WebSocketCloseStatus closeStatus, string? closeStatusDescription) => CloseAsync(closeStatus, closeStatusDescription, CancellationToken.None);

    /// <summary>
    /// Sends data over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="bytes">The bytes to send.</param>
    /// <param name="lockCancellationToken">The cancellation token to use for locking the underlying <see cref="WebSocket"/>.</param>
    /// <param name="sendCancellationToken">The cancellation token to use for sending data over the underlying <see cref="WebSocket"/>.</param>
    public virtual Task SendDataAsync(byte[] bytes, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken) =>
        SendDataAsync(WebSocket.SendDataAsync, bytes, false, lockCancellationToken, sendCancellationToken);

    /// <summary>
    /// Sends a message over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="message">The message to send, encoded as UTF-8 without byte order mark.</param>
    /// <param name="lockCancellationToken">The cancellation token to use for locking the underlying <see cref="WebSocket"/>.</param>
    /// <param name="sendCancellationToken">The cancellation token to use for sending data over the underlying <see cref="WebSocket"/>.</param>
    public virtual Task SendDataAsync(string message, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken) =>
        SendDataAsync(WebSocket.SendDataAsync, WebSocketExtensions.EncodeMessage(message, false), true, lockCancellationToken, sendCancellationToken);

    /// <summary>
    /// Sends data over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="bytes">The bytes to send.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    public virtual Task SendDataAsync(byte[] bytes, CancellationToken cancellationToken) => SendDataAsync(bytes, cancellationToken, CancellationToken.None);

    /// <summary>
    /// Sends data over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="bytes">The bytes to send.</param>
    public Task SendDataAsync(byte[] bytes) => SendDataAsync(bytes, CancellationToken.None);

    /// <summary>
    /// Sends a message over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="message">The message to send.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    public virtual Task SendDataAsync(string message, CancellationToken cancellationToken) => SendDataAsync(message, cancellationToken, CancellationToken.None);

    /// <summary>
    /// Sends a message over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="message">The message to send.</param>
    public Task SendDataAsync(string message) => SendDataAsync(message, CancellationToken.None);

    /// <summary>
    /// Receives data from the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="receiveBufferSize">The size (in bytes) of the buffer to use when receiving data.</param>
    /// <param name="closeConnectionCancellationTokenCreator">The delegate that creates the cancellation token used when closing the connection after a close message has been received.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    public virtual async Task ReceiveDataAsync(int receiveBufferSize, Func<CancellationToken>? closeConnectionCancellationTokenCreator, CancellationToken cancellationToken)
    {
        using var enterTask = _receiveDataLock.EnterAsync(cancellationToken);
        using var receiveDataLock = await enterTask.GetAwaitable();
        // Starting to receive is idempotent. While a loop is running, a second call returns
        // without starting another loop.
        if (ReceivesData)
        {
            return;
        }
        using (var isDisposedTask = IsDisposedAsync())
        {
            if (await isDisposedTask.GetAwaitable())
            {
                DisposeHelper.ThrowObjectDisposedException(GetType());
            }
        }
        // This is called from the ReceiveDataCompleted handler on the thread that runs the
        // completion. Waiting here for the completion event would deadlock, because that event is
        // set only after the handler returns.
        var thread = _receiveDataCompletedThreadId;
        if (thread != InvalidThreadId && thread == Environment.CurrentManagedThreadId)
        {
            throw new InvalidOperationException("Cannot receive data from the underlying WebSocket while completing receive data.");
        }
        // The event starts signaled and resets when this wait passes. A new receive loop therefore
        // starts only after the previous loop's completion has run and set it again.
        using (var waitTask = _receiveDataCompletedEvent.WaitOneAsync(cancellationToken))
        {
            await waitTask.GetAwaitable();
        }
        // The token source is swapped under the write lock so that CloseAsync and
        // CancelReceiveDataAsync, which read it under the same lock, never see a half-replaced
        // source. The linked source also cancels the loop when the caller's token is canceled.
        try
        {
            await using (await _cancellationLock.WriteLockAsync(cancellationToken))
            {
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                _cancellationToken = _cancellationTokenSource.Token;
            }
        }
        catch
        {
            SetReceiveDataCompleted();
            throw;
        }
        _receiveDataTask = ReceiveDataCoreAsync(receiveBufferSize);
        // The continuation runs on the default scheduler and is given the close-token creator as
        // its state. That delegate is only invoked if a close frame has been received, so the
        // close token is created at that moment.
        _receiveDataCompletedTask = _receiveDataTask.ContinueWith(ReceiveDataCompletedAsync, closeConnectionCancellationTokenCreator, TaskScheduler.Default).Unwrap();
    }

    /// <summary>
    /// Receives data from the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="receiveBufferSize">The size (in bytes) of the buffer to use when receiving data.</param>
    public Task ReceiveDataAsync(int receiveBufferSize) => ReceiveDataAsync(receiveBufferSize, null, CancellationToken.None);

    /// <summary>
    /// Receives data from the underlying <see cref="WebSocket"/> using a buffer of 16 KB/16,384 Bytes.
    /// </summary>
    /// <param name="closeConnectionCancellationTokenCreator">The delegate that creates the cancellation token used when closing the connection after a close message has been received.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    public Task ReceiveDataAsync(Func<CancellationToken>? closeConnectionCancellationTokenCreator, CancellationToken cancellationToken) => ReceiveDataAsync(16384, closeConnectionCancellationTokenCreator, cancellationToken);

    /// <summary>
    /// Receives data from the underlying <see cref="WebSocket"/> using a buffer of 16 KB/16,384 Bytes.
    /// </summary>
    public Task ReceiveDataAsync() => ReceiveDataAsync(16384);

    /// <summary>
    /// Cancels receiving data from the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <remarks>
    /// Call this method if you are not in control of handling received data (e.g. when the client is passed
    /// to a server or a managed client) and if you want the automatically performed receive data to nicely
    /// wrap up. This method is also called when the client is disposed. This method can be called multiple times.
    /// </remarks>
    public virtual async Task CancelReceiveDataAsync()
    {
        // The upgradeable read lock lets a repeated or already-canceled call return without
        // waiting for the write lock. The source is canceled at most once.
        await using var readLock = await _cancellationLock.UpgradeableReadLockAsync();
        if (_cancellationTokenSource is null || _cancellationTokenSource.IsCancellationRequested)
        {
            return;
        }
        await using var writeLock = await _cancellationLock.WriteLockAsync();
        _cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Checks if the underlying <see cref="ClientWebSocket"/> is alive.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    /// <returns>false if the client has no keep-alive provider or the check could not be started; otherwise the result of the keep-alive provider.</returns>
    /// <remarks>
    /// Changes of the connection are reported through the <see cref="ConnectionChanged"/> event. If its handler returns <c>false</c>,
    /// the connection is treated as closed. Errors are reported through the <see cref="Error"/> event.
    /// </remarks>
    public bool CheckAlive(CancellationToken cancellationToken) => _client is IKeepAliveProvider keepAlive && keepAlive.CheckAlive(ConnectionChangedCallback, ConnectionErrorCallback, cancellationToken);

    /// <summary>
    /// Checks if the underlying <see cref="ClientWebSocket"/> is alive.
    /// </summary>
    /// <returns>false if the client has no keep-alive provider or the check could not be started; otherwise the result of the keep-alive provider.</returns>
    /// <remarks>
    /// Changes of the connection are reported through the <see cref="ConnectionChanged"/> event. If its handler returns <c>false</c>,
    /// the connection is treated as closed. Errors are reported through the <see cref="Error"/> event.
    /// </remarks>
    public bool CheckAlive() => CheckAlive(CancellationToken.None);

    #endregion

    #region Private methods

    /// <summary>
    /// Handles an occurred error silently and invokes the <see cref="Error"/> event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event args.</param>
    private void HandleError(object? sender, ErrorEventArgs e)
    {
        try
        {
            HandleExceptionSilent(e.Exception);
        }
        catch (Exception exception)
        {
            if (!HandleException(exception))
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Handles an occurred exception silently.
    /// </summary>
    /// <param name="exception">The exception to silently handle.</param>
    private void HandleExceptionSilent(Exception exception)
    {
        if (!HandleException(exception))
        {
            Trace.WriteLine("Handling exception failed: " + exception);
        }
    }

    /// <summary>
    /// Handles the occurred exception and invokes the <see cref="Error"/> event.
    /// </summary>
    /// <param name="exception">The <see cref="Exception"/>.</param>
    /// <param name="count">The current recursion count.</param>
    private bool HandleException(Exception exception, uint count = 0u)
    {
        // Error handlers that throw are reported to Error again. count runs from 0 to 10, so there
        // are at most 11 attempts before giving up and returning false to the caller, which then
        // rethrows.
        if (count > MaxHandleExceptionRecursionCount)
        {
            return false;
        }
        try
        {
            InvokeError(exception);
            return true;
        }
        catch (Exception exception2)
        {
            if (!HandleException(exception2, count + 1))
            {
                throw;
            }
            return false;
        }
        finally
        {
            // Any failure that has left the socket Closed or Aborted also raises ConnectionClosed
            // once, even if the Error handler threw.
            var state = WebSocket.State;
            if (state is WebSocketState.Closed or WebSocketState.Aborted)
            {
                Closed(state == WebSocketState.Aborted);
            }
        }
    }

    /// <summary>
    /// The callback to invoke when the connection has changed.
    /// </summary>
    /// <param name="isAlive">A value indicating whether the endpoint is alive.</param>
    /// <returns>A value indicating whether to continue listening.</returns>
    private bool ConnectionChangedCallback(bool isAlive)
    {
        // A ConnectionChanged handler that returns false means the connection is given up and
        // reported as aborted.
        var keepAlive = InvokeConnectionChanged(isAlive);
        if (!keepAlive)
        {
            Closed(true);
        }
        return keepAlive;
    }

    /// <summary>
    /// The callback to invoke when an error occurred listening to the connection.
    /// </summary>
    /// <param name="exception">The <see cref="Exception"/>.</param>
    private void ConnectionErrorCallback(Exception exception)
    {
        try
        {
            HandleExceptionSilent(exception);
        }
        catch (Exception exception2)
        {
            if (!HandleException(exception2))
            {
                throw;
            }
        }
        finally
        {
            // After an error, keep-alive checking is restarted only if the socket is still
            // Connecting or Open and the provider is no longer running one. It restarts without a
            // cancellation token.
            var state = State;
            if (state is WebSocketState.Connecting or WebSocketState.Open && _client is IKeepAliveProvider keepAlive && !keepAlive.KeepAliveRunning)
            {
                if (!keepAlive.CheckAlive(ConnectionChangedCallback, ConnectionErrorCallback, null))
                {
                    Trace.WriteLine("A keep-alive mechanism is already running.");
                }
            }
        }
    }

    /// <summary>
    /// Closes the underlying connection if closing the underlying connection has not already been done.
    /// </summary>
    /// <param name="aborted">A value indicating whether the underlying connection has been aborted.</param>
    private void Closed(bool aborted)
    {
        lock (_connectionClosedLock)
        {
            // The flag is set in finally, so a throwing ConnectionClosed handler still marks the
            // connection as closed and the event is never raised twice.
            if (!_connectionClosed)
            {
                try
                {
                    InvokeConnectionClosed(aborted);
                }
                finally
                {
                    _connectionClosed = true;
                }
            }
        }
    }

    /// <summary>
    /// Closes the underlying <see cref="WebSocket"/> with a close handshake.
    /// </summary>
    /// <param name="closeStatus">The <see cref="WebSocketCloseStatus"/> to close the underlying <see cref="WebSocket"/> with.</param>
    /// <param name="closeStatusDescription">The close status description to close the underlying <see cref="WebSocket"/> description with.</param>
    /// <param name="cancellationToken">The cancellation token to use.</param>
    private async Task CloseCoreAsync(WebSocketCloseStatus closeStatus, string? closeStatusDescription, CancellationToken cancellationToken)
    {
        // As in AbortAsync, the exception is deferred so that ConnectionClosed (not aborted) is
        // raised even when the handshake fails.
        Exception? exceptionToThrow = null;
        try
        {
            await using var readLock = await _webSocketLock.ReadLockAsync(cancellationToken);
            using var enterTask = _sendDataLock.EnterAsync(cancellationToken);
            using var sendLock = await enterTask.GetAwaitable();
            using var closeTask = WebSocket.CloseAsync(closeStatus, closeStatusDescription, cancellationToken);
            await closeTask.GetAwaitable();
        }
        catch (Exception exception)
        {
            exceptionToThrow = exception;
        }
        finally
        {
            Closed(false);
            if (exceptionToThrow is not null)
            {
                ExceptionDispatchInfo.Capture(exceptionToThrow).Throw();
            }
        }
    }

    /// <summary>
    /// Sends data over the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="sender">The sender to use.</param>
    /// <param name="data">The data to send.</param>
    /// <param name="isText">A value indicating whether sending data is text.</param>
    /// <param name="lockCancellationToken">The cancellation token to use for locking the underlying <see cref="WebSocket"/>.</param>
    /// <param name="sendCancellationToken">The cancellation token to use for sending data over the underlying <see cref="WebSocket"/>.</param>
    private async Task SendDataAsync(Func<byte[], bool, CancellationToken, Task> sender, byte[] data, bool isText, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(sender, nameof(sender));
        // lockCancellationToken only bounds the wait for the locks. Once both locks are held, the
        // send is governed by sendCancellationToken alone. The shared read lock lets sends run
        // alongside receiving but not alongside disposal.
        await using var readLock = await _webSocketLock.ReadLockAsync(lockCancellationToken);
        using var enterTask = _sendDataLock.EnterAsync(lockCancellationToken);
        using var sendLock = await enterTask.GetAwaitable();
        await sender(data, isText, sendCancellationToken).GetAwaitable();
    }

    /// <summary>
    /// Invokes the appropriate received event with the given data.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>The underlying <see cref="Task"/> object.</returns>
    private Task InvokeReceivedAsync(object data)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(data, nameof(data));
        // Payload types other than text, binary or close are rejected as an invalid message type.
        return data switch
        {
            WebSocketTextData webSocketTextData => InvokeMessageReceivedAsync(webSocketTextData.Message),
            WebSocketBinaryData webSocketBinaryData => InvokeBytesReceivedAsync(webSocketBinaryData.Bytes),
            WebSocketCloseData webSocketCloseData => InvokeCloseReceivedAsync(webSocketCloseData.CloseStatus, webSocketCloseData.CloseStatusDescription),
            _ => throw new WebSocketException(WebSocketError.InvalidMessageType)
        };
    }

    /// <summary>
    /// Receives data from the underlying <see cref="WebSocket"/>.
    /// </summary>
    /// <param name="receiveBufferSize">The size (in bytes) of the buffer to use when receiving data.</param>
    /// <remarks>
    /// Data is received as long as the underlying <see cref="WebSocket"/> can receive data and receiving data has not been canceled.
    /// Afterwards, all pending tasks are wrapped up. Cancellation of receiving data is ignored, other exceptions are passed
    /// to the <see cref="Error"/> event.
    /// </remarks>
    private async Task ReceiveDataCoreAsync(int receiveBufferSize)
    {
        var tasks = new List<Task>();
        try
        {
            try
            {
                // A single buffer is reused for every receive. A new receive is queued only when
                // receivesDataProperty yields true, and it is set true again only after the
                // previous payload has been handed off and the buffer cleared. This means at most
                // one receive uses the buffer at a time.
                var webSocketBuffer = System.Net.WebSockets.WebSocket.CreateServerBuffer(receiveBufferSize);
                var receivesDataProperty = new AutoResetProperty<bool>(true, false);
                await using var readLock = await _webSocketLock.ReadLockAsync(_cancellationToken);
                while (WebSocket.CanReceiveData() && !_cancellationTokenSource!.IsCancellationRequested)
                {
                    if ((bool)receivesDataProperty)
                    {
                        // The list mixes pending receives (Task<object>) with running
                        // event-handler tasks, so handlers run concurrently with the next receive.
                        tasks.Add(WebSocket.ReceiveDataAsync(webSocketBuffer, _cancellationToken));
                    }
                    using (var waitTask = Task.WhenAny(tasks))
                    {
                        var completedTask = await waitTask.GetAwaitable();
                        if (!tasks.Remove(completedTask))
                        {
                            throw new InvalidOperationException($"Cannot remove completed task with ID '{completedTask.Id}' from the list of running tasks while receiving data.");
                        }
                        // A Task<object> is a finished receive whose payload is dispatched to the
                        // events. Any other task is a finished handler, awaited here so that its
                        // exception surfaces.
                        if (completedTask is Task<object> retrieveDataTask)
                        {
                            tasks.Add(InvokeReceivedAsync(await retrieveDataTask.GetAwaitable()));
                            // The payload object has already been taken from the task, so the
                            // shared buffer can be cleared before the next receive reuses it.
                            Array.Clear(webSocketBuffer.Array!, webSocketBuffer.Offset, webSocketBuffer.Count);
                            receivesDataProperty.SetValue(true);
                        }
                        else
                        {
                            await completedTask.GetAwaitable();
                        }
                    }
                }
                // Once the socket can no longer receive, this drains the remaining handlers and
                // any last receive. Draining stops early if receiving was canceled.
                while (tasks.Any() && !_cancellationTokenSource!.IsCancellationRequested)
                {
                    using (var waitTask = Task.WhenAny(tasks))
                    {
                        var completedTask = await waitTask.GetAwaitable();
                        if (!tasks.Remove(completedTask))
                        {
                            throw new InvalidOperationException($"Cannot remove completed task with ID '{completedTask.Id}' from the list of running tasks after data has been received.");
                        }
                        if (completedTask is Task<object> retrieveDataTask)
                        {
                            tasks.Add(InvokeReceivedAsync(await retrieveDataTask.GetAwaitable()));
                        }
                        else
                        {
                            await completedTask.GetAwaitable();
                        }
                    }
                }
            }
            catch (OperationCanceledException exception)
            {
                // Only cancellation caused by this client's own token ends the loop quietly.
                // Cancellation from any other token propagates.
                if (exception.CancellationToken != _cancellationToken)
                {
                    throw;
                }
            }
            catch (Exception exception)
            {
                // Other failures go to Error. They are rethrown only when reporting fails, which
                // faults the task that the continuation sees.
                if (!HandleException(exception))
                {
                    throw;
                }
            }
        }
        finally
        {
            // All outstanding tasks are awaited, so the completion continuation never runs while a
            // handler is still active. A fault here propagates from the loop task.
            using var whenAllTask = Task.WhenAll(tasks);
            await whenAllTask.GetAwaitable();
        }
    }

    /// <summary>
    /// Sets the state of the event that signals that receiving data has completed.
    /// </summary>
    private void SetReceiveDataCompleted()
    {
        // A failure to signal completion would block every later ReceiveDataAsync, so it throws
        // instead of continuing silently.
        if (!_receiveDataCompletedEvent.Set())
        {
            throw new InvalidOperationException("Cannot set the state of the event that signals that receiving data has completed.");
        }
    }

    /// <summary>
    /// Handles (potential) exceptions that occurred while receiving data.
    /// </summary>
    /// <param name="receiveDataTask">The task that received data from the underlying <see cref="WebSocket"/>.</param>
    /// <param name="state">The closure bound to the continuation.</param>
    /// <returns>The underlying <see cref="Task"/> object.</returns>
    private async Task ReceiveDataCompletedAsync(Task receiveDataTask, object? state)
    {
        // The thread ID lets ReceiveDataAsync and DisposeAsync detect being called from a
        // completion handler on this thread and throw instead of deadlocking.
        _receiveDataCompletedThreadId = Environment.CurrentManagedThreadId;
        try
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(receiveDataTask, nameof(receiveDataTask));
            if (!receiveDataTask.IsCompleted)
            {
                throw new InvalidOperationException("The task that received data from the underlying WebSocket has not completed.");
            }
            InvokeReceiveDataCompleted(receiveDataTask);
            // A reply is sent only when the peer started the close. CloseMode decides between
            // abort, a close handshake, or neither.
            if (WebSocket.State == WebSocketState.CloseReceived)
            {
                var closeMode = CloseMode;
                if (closeMode == WebSocketCloseMode.Abort)
                {
                    using var abortTask = AbortAsync();
                    await abortTask.GetAwaitable();
                }
                else if (closeMode == WebSocketCloseMode.Close)
                {
                    // Without a peer status, NormalClosure is used. Otherwise the peer's status
                    // and description are echoed back.
                    var closeStatus = CloseStatus ?? WebSocketCloseStatus.NormalClosure;
                    var closeStatusDescription = CloseStatusDescription;
                    using var closeTask = CloseCoreAsync(closeStatus, closeStatusDescription, (state as Func<CancellationToken>)?.Invoke() ?? CancellationToken.None);
                    await closeTask.GetAwaitable();
                }
            }
        }
        catch (Exception exception)
        {
            if (!HandleException(exception))
            {
                throw;
            }
        }
        finally
        {
            // The ID is cleared before the event is set, so a receive started right after the
            // signal is not mistaken for reentry.
            _receiveDataCompletedThreadId = InvalidThreadId;
            SetReceiveDataCompleted();
        }
    }

    /// <summary>
    /// Invokes the <see cref="MessageReceivedAsync"/> event.
    /// </summary>
    /// <param name="message">The message to pass through to the event.</param>
    internal virtual Task InvokeMessageReceivedAsync(string message) => MessageReceivedAsync.InvokeAsync(this, new MessageReceivedEventArgs(message));

    /// <summary>
    /// Invokes the <see cref="BytesReceivedAsync"/> event.
    /// </summary>
    /// <param name="bytes">The bytes to pass through to the event.</param>
    internal virtual Task InvokeBytesReceivedAsync(byte[] bytes) => BytesReceivedAsync.InvokeAsync(this, new BytesReceivedEventArgs(bytes));

    /// <summary>
    /// Invokes the <see cref="CloseReceivedAsync"/> event.
    /// </summary>
    /// <param name="closeStatus">The close status to pass through to the event.</param>
    /// <param name="closeStatusDescription">The close status description to pass through to the event.</param>
    internal virtual Task InvokeCloseReceivedAsync(WebSocketCloseStatus closeStatus, string? closeStatusDescription) => CloseReceivedAsync.InvokeAsync(this, new CloseReceivedEventArgs(closeStatus, closeStatusDescription));

    /// <summary>
    /// Invokes the <see cref="ConnectionClosed"/> event.
    /// </summary>
    /// <param name="aborted">A value indicating whether the underlying connection has been aborted.</param>
    internal virtual void InvokeConnectionClosed(bool aborted) => ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs(aborted));

    /// <summary>
    /// Invokes the <see cref="ConnectionChanged"/> event.
    /// </summary>
    /// <param name="isAlive">A value indicating whether the underlying connection is alive.</param>
    /// <returns>true if the connection should be kept open; otherwise false.</returns>
    internal virtual bool InvokeConnectionChanged(bool isAlive) => ConnectionChanged.Return(this, new ConnectionChangedEventArgs(isAlive));

    /// <summary>
    /// Invokes the <see cref="ReceiveDataCompleted"/> event.
    /// </summary>
    /// <param name="receiveDataTask">The task that received data from the underlying <see cref="WebSocket"/>.</param>
    internal virtual void InvokeReceiveDataCompleted(Task receiveDataTask) => ReceiveDataCompleted?.Invoke(this, new ReceiveDataCompletedEventArgs(receiveDataTask));

    /// <summary>
    /// Invokes the <see cref="Error"/> event.
    /// </summary>
    /// <param name="exception">The exception to pass through to the event.</param>
    internal virtual void InvokeError(Exception exception) => Error?.Invoke(this, new ErrorEventArgs(exception));

    /// <summary>
    /// Invokes the <see cref="Disposed"/> event.
    /// </summary>
    internal virtual void InvokeDisposed() => Disposed?.Invoke(this, EventArgs.Empty);

    #endregion

    #region Disposal

    /// <summary>
    /// Determines whether this instance has been disposed asynchronously.
    /// </summary>
    /// <returns>true if this instance has been disposed; otherwise false.</returns>
    public virtual Task<bool> IsDisposedAsync() => _isDisposed.GetSafeValueAsync();

    /// <summary>
    /// Cleans up all resources that are used by this instance asynchronously.
    /// </summary>
    /// <param name="disposing">A value indicating whether this instance is disposing.</param>
    /// <remarks>
    /// This method is thread-safe and can be called many times.
    /// </remarks>
    protected virtual async ValueTask DisposeAsync(bool disposing)
    {
        var valueLock = _isDisposed.ValueLock;
        // If the upgradeable lock is already held here, this call comes from inside disposal. It
        // fails instead of waiting on itself.
        if (valueLock.IsUpgradeableReadLockHeld)
        {
            throw new InvalidOperationException("Cannot dispose the WebSocket client while disposing.");
        }
        await using (await valueLock.UpgradeableReadLockAsync())
        {
            // A second or concurrent dispose returns after the first has finished, without raising
            // Disposed again.
            if (_isDisposed.UnsafeValue)
            {
                return;
            }
            if (disposing)
            {
                // Disposing from a completion handler would wait for that same completion, so it
                // is rejected.
                var thread = _receiveDataCompletedThreadId;
                if (thread != InvalidThreadId && thread == Environment.CurrentManagedThreadId)
                {
                    throw new InvalidOperationException("Cannot dispose the WebSocket client while completing receive data.");
                }
                // Holding the receive lock keeps a new receive loop from starting while resources
                // are torn down.
                using (var enterTask = _receiveDataLock.EnterAsync())
                using (await enterTask.GetAwaitable())
                {
                    using (var cancelTask = CancelReceiveDataAsync())
                    {
                        await cancelTask.GetAwaitable();
                    }
                    // The loop is awaited first and its continuation second, without throwing. Only
                    // the continuation's fault is reported when a continuation exists, because it
                    // already handled the loop's outcome.
                    if (_receiveDataTask is not null)
                    {
                        await _receiveDataTask.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                        if (_receiveDataCompletedTask is not null)
                        {
                            await _receiveDataCompletedTask.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                            if (_receiveDataCompletedTask.IsFaulted)
                            {
                                HandleExceptionSilent(_receiveDataCompletedTask.Exception!);
                            }
                        }
                        else if (_receiveDataTask.IsFaulted)
                        {
                            HandleExceptionSilent(_receiveDataTask.Exception!);
                        }
                    }
                    // A read lock held here means disposal was called from within receiving or
                    // sending. Waiting for the write lock would then deadlock.
                    if (_webSocketLock.IsReadLockHeld)
                    {
                        throw new InvalidOperationException("Cannot dispose the WebSocket client while receiving data.");
                    }
                    await using (await _webSocketLock.WriteLockAsync())
                    {
                        // On .NET Framework, a Closed socket that belongs to an owning client is
                        // aborted instead of disposed.
                        if (_client is not null && State == WebSocketState.Closed && FrameworkInformation.RunningNetFramework)
                        {
                            WebSocket.Abort();
                        }
                        else
                        {
                            try
                            {
                                // The socket may already have been disposed elsewhere, so a second
                                // dispose is tolerated.
                                WebSocket.Dispose();
                            }
                            catch (ObjectDisposedException)
                            {
                                // Ignore.
                            }
                        }
                        Closed(true);
                        // The owning client is disposed here, and asynchronous disposal is
                        // preferred when it is available.
                        switch (_client)
                        {
                            case IAsyncDisposable asyncDisposable:
                                await asyncDisposable.DisposeAsync().GetAwaitable();
                                break;
                            case IDisposable disposable:
                                disposable.Dispose();
                                break;
                        }
                    }
                    // The source is disposed but not set to null, so CancelReceiveDataAsync after
                    // disposal still sees it.
                    await using (await _cancellationLock.UpgradeableReadLockAsync())
                    {
                        if (_cancellationTokenSource is not null)
                        {
                            await using (await _cancellationLock.WriteLockAsync())
                            {
                                _cancellationTokenSource.Dispose();
                            }
                        }
                    }
                    _context.Dispose();
                    using (var setDisposedTask = _isDisposed.SetSafeValueAsync(true))
                    {
                        await setDisposedTask.GetAwaitable();
                    }
                }
            }
            else
            {
                // Without disposing, only the disposed flag is set. No locks are taken and no
                // resources are released.
                using (var setDisposedTask = _isDisposed.SetSafeValueAsync(true))
                {
                    await setDisposedTask.GetAwaitable();
                }
            }
            // Disposed is raised once, from within the lock, after the flag has been set.
            InvokeDisposed();
        }
    }

    /// <summary>
    /// Cleans up all resources that are used by this instance asynchronously.
    /// </summary>
    public ValueTask DisposeAsync() => DisposeAsync(true);

    /// <summary>
    /// Determines whether this instance has been disposed.
    /// </summary>
    /// <returns>true if this instance has been disposed; otherwise false.</returns>
    public bool IsDisposed => _isDisposed.UnsafeValue;

    /// <summary>
    /// Cleans up all resources that are used by this instance.
    /// </summary>
    /// <param name="disposing">A value indicating whether this instance is disposing.</param>
    /// <remarks>
    /// This method is thread-safe and can be called many times.
    /// </remarks>
    protected virtual void Dispose(bool disposing) => DisposeAsync(disposing).WaitForCompletion();

    /// <summary>
    /// Cleans up all resources that are used by this instance.
    /// </summary>
    public void Dispose() => Dispose(true);

    #endregion

    #region Fields
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly JoinableTaskContext _context = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncReaderWriterLock _webSocketLock;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _connectionClosedLock = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncSemaphore _endpointLock = new(1);
    /// <summary>
    /// It starts signaled, so the first ReceiveDataAsync does not wait.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AutoResetEvent _receiveDataCompletedEvent = new(true);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncSemaphore _receiveDataLock = new(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncSemaphore _sendDataLock = new(1);
    /// <summary>
    /// This is the owning client, or null. Keep-alive support exists only when this object
    /// implements IKeepAliveProvider.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object? _client;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncAdvancedThreadSafeProperty<bool> _isDisposed = new(default(bool));
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncReaderWriterLock _cancellationLock;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CancellationToken _cancellationToken = CancellationToken.None;
    /// <summary>
    /// The field is volatile because it is written on the continuation thread and read by callers
    /// on other threads.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private volatile int _receiveDataCompletedThreadId = InvalidThreadId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CancellationTokenSource? _cancellationTokenSource;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _connectionClosed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task? _receiveDataTask;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task? _receiveDataCompletedTask;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int InvalidThreadId = -1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const uint MaxHandleExceptionRecursionCount = 10u;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WebSocketClient{TWebSocket}"/> class.
    /// </summary>
    /// <param name="webSocket">The <see cref="WebSocket"/> to use.</param>
    /// <param name="endpoint">The <see cref="WebSocketEndpoint"/> representing the endpoint with which the underlying <see cref="WebSocket"/> is connected.</param>
    /// <param name="client">The client owning this instance or <c>null</c> if the client is the instance itself.</param>
    public WebSocketClient(TWebSocket webSocket, WebSocketEndpoint? endpoint = default, object? client = null)
    {
        // Both reader-writer locks share one JoinableTaskContext, which is disposed during
        // disposal.
        _webSocketLock = new AsyncReaderWriterLock(_context);
        WebSocket = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
        var state = WebSocket.State;
        // The rule is that an endpoint is given exactly when the socket has already left the None
        // state. Without an endpoint the client must connect itself later through ConnectAsync.
        if (!endpoint.HasValue)
        {
            if (state != WebSocketState.None)
            {
                throw new WebSocketException(WebSocketError.InvalidState, "WebSocket must not be connected if no endpoint is specified.");
            }
        }
        else
        {
            if (state == WebSocketState.None)
            {
                throw new WebSocketException(WebSocketError.InvalidState, "WebSocket must be connected if an endpoint is specified.");
            }
            Endpoint = endpoint;
        }
        _client = client;
        _cancellationLock = new AsyncReaderWriterLock(_context);
    }
    #endregion
}
