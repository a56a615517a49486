/*
 * Runs a WebSocket server loop over an IListener. StartAsync starts the listener and begins an
 * asynchronous retrieval, and the listener's callback, RetrieveRequest, blocks on
 * RetrieveRequestAsync to process one request. AcceptRequest's flags then decide whether the next
 * retrieval is begun and whether the request is upgraded and handed to WebSocketAcceptedAsync.
 * _listenerLock is shared: request processing holds its read lock throughout, while start, stop
 * and dispose take the write lock to change the listener, so they wait for requests in progress.
 * _isRetrieving records whether a retrieval is pending, and _isDisposed with an AutoResetEvent
 * lets disposal wait for that pending callback to see the shutdown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Internals.Events.Extensions;
using Internals.Synchronization.Properties.Concurrent.Threading;
using Internals.Synchronization.Tasks.Extensions;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Base;

using global::System.Diagnostics.CodeAnalysis;
using global::PluginWebSocket.Events;
using global::PluginWebSocket.Servers.Common;

/// <summary>
/// Derived servers supply the accept decision and the per-socket work; the listener, locking,
/// retrieval chain and error reporting live here.
/// </summary>
public abstract class WebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket> :
    IWebSocketServer<TConfiguration, TRequest, TConnection> where TRequest : IRequest<TConnection> where TConnection : IConnection<TWebSocket>
{
    /// <summary>
    /// Cap on nested Error raisings when Error handlers themselves throw; see
    /// HandleException(Exception, uint).
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const uint MaxHandleExceptionRecursionCount = 10;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly JoinableTaskContext _context = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncAdvancedThreadSafeProperty<bool> _isDisposed = new(false);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncAdvancedThreadSafeProperty<bool> _isRetrieving = new(false);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IListener<TConfiguration, TRequest> _listener;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AsyncReaderWriterLock _listenerLock;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Set by a callback that finds the server disposed, and awaited by DisposeAsync while a
    /// retrieval is still pending.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly AutoResetEvent _retrieveRequestCompletedEvent = new(false);

    protected WebSocketServer(IListener<TConfiguration, TRequest> listener)
    {
        // The lock is bound to the server's own JoinableTaskContext, which is why _context is kept
        // as a field.
        _listenerLock = new AsyncReaderWriterLock(_context);

        _listener = listener ?? throw new ArgumentNullException(nameof(listener));
        // Captured once, so every accepted connection shares the token that DisposeAsync cancels
        // when AbortOnDispose is set.
        _cancellationToken = _cancellationTokenSource.Token;
    }

    /// <summary>
    /// Returns flags: Accept upgrades this request, and Continue begins retrieving the next one;
    /// they are tested independently.
    /// </summary>
    protected abstract RequestActions AcceptRequest(TRequest request);

    /// <summary>
    /// Awaited inside the listener callback while the read lock is held, so a long-running handler
    /// keeps stop and dispose waiting.
    /// </summary>
    protected abstract Task WebSocketAcceptedAsync(TWebSocket webSocket);

    public bool AbortOnDispose { get; set; }

    /// <summary>
    /// Needs both a listening listener and a pending retrieval; after a retrieval chain ends
    /// without Continue this turns false while the listener still listens.
    /// </summary>
    public bool IsStarted => _listener.IsListening && _isRetrieving.UnsafeValue;

    public TConfiguration Configuration => _listener.Configuration;

    private void BeginRetrieveRequest(IListener<TConfiguration, TRequest> listener)
    {
        listener.ThrowIfNull();

        // The server itself is passed as async state; RetrieveRequestAsync recovers it from there,
        // since the callback is static.
        var asyncResult = listener.BeginRetrieveRequest(RetrieveRequest, this);
        if (asyncResult == null) {
            throw new InvalidOperationException("Cannot begin retrieving a request.");
        }
    }

    private static async Task RetrieveRequestAsync(IAsyncResult asyncResult)
    {
        asyncResult.ThrowIfNull();

        var state = asyncResult.AsyncState;
        if (state == null) {
            throw new ArgumentException("Async state cannot be null.", nameof(asyncResult));
        }

        if (state is not WebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket> server) {
            throw new InvalidCastException(
                string.Format(
                    CultureInfo.CurrentCulture, "Unable to cast object of type '{0}' to type '{1}'.",
                    state.GetType(), typeof(WebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket>)
                )
            );
        }

        try {
            // The read lock is held until the request is fully handled, so StopAsync and
            // DisposeAsync cannot change the listener under a running handler; a nested callback
            // begun through Continue can take its own read lock alongside.
            await using (await server._listenerLock.ReadLockAsync()) {
                using (var isDisposedTask = server.IsDisposedAsync()) {
                    // DisposeAsync sets the flag under the write lock, so a callback that gets the
                    // read lock afterwards sees it, skips EndRetrieveRequest and only wakes the
                    // waiting disposer.
                    if (await isDisposedTask.GetAwaitable()) {
                        if (server._retrieveRequestCompletedEvent.Set()) {
                            return;
                        }

                        throw new InvalidOperationException("Cannot signal that retrieving the request has completed.");
                    }

                    // Set once the next retrieval has been begun; while false, the finally block
                    // below marks retrieval as stopped.
                    var completedSynchronously = false;
                    var listener = server._listener;
                    var request = listener.EndRetrieveRequest(asyncResult);
                    try {
                        if (listener.IsListening) {
                            if (request == null) {
                                throw new InvalidOperationException("Request cannot be null.");
                            }

                            // Continue is handled before Accept, so with Accept|Continue the next
                            // request is retrieved while this one is served; with Accept alone
                            // retrieval stops after serving it, until StartAsync runs again.
                            if (request.IsWebSocketRequest) {
                                var actions = server.AcceptRequest(request);
                                var accepting = actions.HasFlag(RequestActions.Accept);
                                try {
                                    if (actions.HasFlag(RequestActions.Continue)) {
                                        server.BeginRetrieveRequest(listener);
                                        completedSynchronously = true;
                                    }

                                    if (accepting) {
                                        // A null result from AcceptWebSocket, such as when no
                                        // AcceptingRequest handler returns options, falls back to
                                        // RequestOptions.Default.
                                        var options = server.AcceptWebSocket(request) ?? RequestOptions.Default;
                                        var connection = request.AcceptWebSocket(options, server._cancellationToken);
                                        if (connection != null) {
                                            var webSocket = connection.WebSocket;
                                            try {
                                                server.AcceptedConnection?.Invoke(
                                                    server, new AcceptedConnectionEventArgs<TConnection>(connection)
                                                );
                                            } catch (Exception) {
                                                // If an AcceptedConnection handler throws, the
                                                // socket is disposed here before the exception is
                                                // rethrown, so it is not left open with no owner.
                                                if (webSocket is IAsyncDisposable asyncDisposable) {
                                                    await asyncDisposable.DisposeAsync().GetAwaitable();
                                                } else if (webSocket is IDisposable disposable) {
                                                    disposable.Dispose();
                                                }

                                                throw;
                                            }

                                            using (var acceptedTask = server.WebSocketAcceptedAsync(webSocket)) {
                                                await acceptedTask.GetAwaitable();
                                            }
                                        }

                                        // Cleared on success, including when AcceptWebSocket
                                        // returned no connection, so only an exception leaves it
                                        // true for the finally block.
                                        accepting = false;
                                    }
                                } finally {
                                    // Reached with accepting still true only when upgrading or
                                    // handling threw; the exception continues to the outer catch
                                    // afterwards.
                                    if (accepting) {
                                        server.AcceptRequestFailed(request);
                                    }
                                }
                            } else {
                                // Retrieving goes on after a request that is no WebSocket request.
                                server.BeginRetrieveRequest(listener);
                                completedSynchronously = true;
                                server.UnhandledRequest?.Invoke(
                                    server, new UnhandledRequestEventArgs<TRequest>(request)
                                );
                            }
                        }
                    } finally {
                        // Covers a stopped listener, a request without Continue, and any exception
                        // before the next retrieval began.
                        if (!completedSynchronously) {
                            using (var task = server._isRetrieving.SetSafeValueAsync(false)) {
                                await task.GetAwaitable();
                            }
                        }
                    }
                }
            }
        } catch (Exception exception) {
            // Every failure is reported through Error; it is swallowed when reporting succeeds,
            // which includes the case of no subscriber, and rethrown otherwise.
            if (!server.HandleException(exception)) {
                throw;
            }
        }
    }

    /// <summary>
    /// The listener callback is synchronous, so it blocks its thread until the whole request,
    /// including WebSocketAcceptedAsync, has finished.
    /// </summary>
    private static void RetrieveRequest(IAsyncResult asyncResult)
    {
        using (var task = RetrieveRequestAsync(asyncResult)) {
            task.WaitForCompletion();
        }
    }

    /// <summary>
    /// Returns true when Error was raised without throwing. If a handler throws, that exception is
    /// reported at count + 1; success there returns false, so the caller rethrows its original
    /// exception.
    /// </summary>
    private bool HandleException(Exception exception, uint count)
    {
        // If every handler call throws, Error is raised for counts 0 through 10, eleven times, and
        // then the exception from the last call propagates.
        if (count > MaxHandleExceptionRecursionCount) {
            return false;
        }

        try {
            Error?.Invoke(this, new ErrorEventArgs(exception));
        } catch (Exception ex) {
            if (!HandleException(ex, count + 1)) {
                throw;
            }

            return false;
        }

        return true;
    }

    public event EventHandler<UnhandledRequestEventArgs<TRequest>>? UnhandledRequest;
    public event Func<object, AcceptingRequestEventArgs<TRequest>, RequestOptions?>? AcceptingRequest;
    public event EventHandler<AcceptedConnectionEventArgs<TConnection>>? AcceptedConnection;
    public event EventHandler<ErrorEventArgs>? Error;

    /// <summary>
    /// Condition for the spin in DisposeAsync.
    /// </summary>
    private bool IsNoReadLockHeld() => !_listenerLock.IsReadLockHeld;

    /// <summary>
    /// Raises AcceptingRequest and uses its result as the options; derived servers may override
    /// this instead.
    /// </summary>
    protected virtual RequestOptions? AcceptWebSocket(TRequest request) =>
        AcceptingRequest.Return(this, new AcceptingRequestEventArgs<TRequest>(request));

    /// <summary>
    /// Hook called when upgrading or handling an accepted request threw; the base does nothing.
    /// </summary>
    protected virtual void AcceptRequestFailed(TRequest request)
    {
    }

    protected bool HandleException(Exception exception) => HandleException(exception, 0);

    public async Task StartAsync()
    {
        // A caller inside request processing holds the read lock, and the write lock taken below
        // cannot be obtained from it.
        if (_listenerLock.IsReadLockHeld) {
            throw new InvalidOperationException("Cannot start the WebSocket server while retrieving an incoming request.");
        }

        // The upgradeable read lock lets the listener state be checked and then written without
        // another writer slipping in between.
        await using (await _listenerLock.UpgradeableReadLockAsync()) {
            if (!_listener.IsListening) {
                await using (await _listenerLock.WriteLockAsync()) {
                    _listener.Start();
                }
            }

            // Checked under the flag's lock so concurrent StartAsync calls begin at most one
            // retrieval.
            await using (await _isRetrieving.ValueLock.UpgradeableReadLockAsync()) {
                // ReSharper disable once InvertIf
                if (!_isRetrieving.UnsafeValue) {
                    BeginRetrieveRequest(_listener);
                    using (var task = _isRetrieving.SetSafeValueAsync(true)) {
                        await task.GetAwaitable();
                    }
                }
            }
        }
    }

    public async Task StopAsync()
    {
        // Same rule as in StartAsync: handlers running under the read lock must not call this.
        if (_listenerLock.IsReadLockHeld) {
            throw new InvalidOperationException("Cannot stop the WebSocket server while retrieving an incoming request.");
        }

        await using (await _listenerLock.WriteLockAsync()) {
            _listener.Stop();
            // Stopping ends the pending retrieval, so StartAsync begins a new one and DisposeAsync
            // does not wait for it.
            using (var task = _isRetrieving.SetSafeValueAsync(false)) {
                await task.GetAwaitable();
            }
        }
    }

    public Task<bool> IsDisposedAsync() => _isDisposed.GetSafeValueAsync();

    /// <summary>
    /// Idempotent: a second call returns at once. With disposing false only the flag is set; the
    /// listener is left untouched.
    /// </summary>
    protected virtual async ValueTask DisposeAsync(bool disposing)
    {
        await using (await _isDisposed.ValueLock.UpgradeableReadLockAsync()) {
            if (_isDisposed.UnsafeValue) {
                return;
            }

            if (disposing) {
                // Cancelling first lets connections still accepting or running on the token end,
                // so the write lock below can be obtained.
                var abortOnDispose = AbortOnDispose;
                // ReSharper disable once MergeIntoNegatedPattern
                if (abortOnDispose && !_cancellationTokenSource.IsCancellationRequested) {
                    _cancellationTokenSource.Cancel();
                }

                if (_listenerLock.IsReadLockHeld) {
                    throw new InvalidOperationException("Cannot dispose the WebSocket server while retrieving an incoming request.");
                }

                await using (await _listenerLock.WriteLockAsync()) {
                    if (abortOnDispose) {
                        _listener.Abort();
                    } else {
                        _listener.Close();
                    }

                    if (_listener is IAsyncDisposable asyncDisposable) {
                        await asyncDisposable.DisposeAsync().GetAwaitable();
                    } else if (_listener is IDisposable disposable) {
                        disposable.Dispose();
                    }

                    // Set before the write lock is released so the pending callback sees it, as
                    // described in RetrieveRequestAsync.
                    using (var task = _isDisposed.SetSafeValueAsync(true)) {
                        await task.GetAwaitable();
                    }
                }

                await using (await _isRetrieving.ValueLock.UpgradeableReadLockAsync()) {
                    // ReSharper disable once InvertIf
                    if (_isRetrieving.UnsafeValue) {
                        // Blocks until the pending callback signals; if the chain already ended,
                        // _isRetrieving is false and this wait is skipped.
                        using (var waitTask = _retrieveRequestCompletedEvent.WaitOneAsync(Timeout.Infinite)) {
                            if (!await waitTask.GetAwaitable()) {
                                throw new InvalidOperationException("Retrieving request failed.");
                            }
                        }

                        using (var task = _isRetrieving.SetSafeValueAsync(false)) {
                            await task.GetAwaitable();
                        }

                        // Waits, by spinning, until IsNoReadLockHeld reports no read lock held
                        // before returning.
                        SpinWait.SpinUntil(IsNoReadLockHeld);

                        Thread.SpinWait(10);
                    }
                }

                return;
            }

            using (var disposedTask = _isDisposed.SetSafeValueAsync(true)) {
                await disposedTask.GetAwaitable();
            }
        }
    }

    public ValueTask DisposeAsync() => DisposeAsync(true);

    public bool IsDisposed => _isDisposed.UnsafeValue;

    /// <summary>
    /// Blocks the calling thread until DisposeAsync completes.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        var task = DisposeAsync(disposing);
        task.WaitForCompletion();
    }

    public void Dispose() => Dispose(true);
}
