/*
 * Correlates WebSocket requests with their replies for a client whose type is a generic parameter,
 * over text messages, binary messages or both. The constructor subscribes to the client's receive
 * and close events. Each received payload is turned into a response by a derived class and matched
 * by identifier against a collection of pending requests. SendAsync registers a pending entry
 * before sending, then waits with a timeout and optional retries. Responses that match no entry go
 * to HandleResponseAsync, and errors from receiving go to the Error event. Closing the connection
 * completes every waiting request with null, and disposal cancels a token shared by all pending
 * waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.VisualStudio.Threading;

using PluginWebSocket.Clients;
using PluginWebSocket.Communication.Exceptions;
using PluginWebSocket.Events;

using Internals.Collections.Generic;
using Internals.Synchronization.Tasks.Extensions;

namespace PluginWebSocket.Communication.Connections
{
    public abstract partial class Connection<TResponse, TIdentifier, TWebSocketClient> : IAsyncDisposable, IDisposable
        where TResponse : class, IIdentifiable<TIdentifier>
        where TWebSocketClient : IWebSocketClient
    {
        /// <summary>
        /// Operations SendAsync and the receive path use to track outstanding requests by
        /// identifier; Complete reports whether a waiting entry existed for the response's
        /// identifier.
        /// </summary>
        private interface IPendingRequestCollection : IDisposable
        {
            void Submit(PendingRequest request);
            bool Cancel(TIdentifier id);
            bool Complete(TResponse response);
            void CompleteAll(TResponse response);
        }

        /// <summary>
        /// One outstanding request that a response with the same identifier can complete. It
        /// carries the connection-wide token given at construction, so disposing the connection
        /// ends any wait on it.
        /// </summary>
        private sealed class PendingRequest : IArticle<TIdentifier>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly CancellationToken _cancellationToken;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TaskCompletionSource<TResponse> _completed = new TaskCompletionSource<TResponse>();

            /// <summary>
            /// A null identifier is rejected here, so every registered entry can be looked up by
            /// its identifier.
            /// </summary>
            public PendingRequest(TIdentifier id, CancellationToken cancellationToken)
            {
                id.ThrowIfNull(nameof(id));

                Id = id;
                _cancellationToken = cancellationToken;
            }

            public TIdentifier Id { get; }

            /// <summary>
            /// Becomes true once SetCompleted has run, including when the result is null as in
            /// Clear(null); the retry loop in SendAsync stops on this.
            /// </summary>
            public bool IsCompleted => _completed.Task.IsCompleted;

            /// <summary>
            /// TaskCompletionSource.SetResult throws if the result is already set. The collection
            /// removes an entry before completing it, so each entry it completes is completed once.
            /// </summary>
            public void SetCompleted(TResponse response)
            {
                _completed.SetResult(response);
            }

            /// <summary>
            /// Returns the response, or null when the timeout elapses or either token is cancelled;
            /// it never throws for cancellation.
            /// </summary>
            private async Task<TResponse> WaitForCompletionAsync(int millisecondsTimeout, CancellationToken cancellationToken)
            {
                // With no caller token, only the connection token matters, so no linked source is
                // created.
                if (cancellationToken == CancellationToken.None)
                {
                    return await WaitForCompletionCoreAsync(millisecondsTimeout, _cancellationToken).GetAwaitable();
                }

                // The linked token is cancelled when either the caller's token or the connection
                // token is cancelled.
                using (var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationToken))
                {
                    return await WaitForCompletionCoreAsync(millisecondsTimeout, linkedCancellationTokenSource.Token).GetAwaitable();
                }
            }

            public Task<TResponse> WaitForCompletionAsync(TimeSpan timeout, CancellationToken cancellationToken)
            {
                return WaitForCompletionAsync(timeout.GetMilliseconds(), cancellationToken);
            }

            /// <summary>
            /// A token that is already cancelled skips the wait and returns null at once.
            /// </summary>
            private async Task<TResponse> WaitForCompletionCoreAsync(int millisecondsTimeout, CancellationToken cancellationToken)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    var completionTask = _completed.Task;
                    // Task.Delay completes as cancelled when the token fires, so WhenAny returns
                    // the delay task and the method falls through to null instead of throwing. For
                    // example, a 5000 ms timeout with no reply also returns null after five
                    // seconds.
                    var completedTask = await Task.WhenAny(completionTask, Task.Delay(millisecondsTimeout, cancellationToken)).GetAwaitable();
                    if (completedTask == completionTask)
                    {
                        return completionTask.Result;
                    }
                }

                // Null covers timeout and cancellation alike; callers cannot tell them apart from
                // this value.
                return null;
            }
        }

        /// <summary>
        /// Keyed store of pending requests. Submit, Cancel and the removal helpers each take
        /// _pendingRequestsLock around their changes; disposal is guarded by a separate lock.
        /// </summary>
        private sealed class PendingRequestCollection : ArticleCollection<TIdentifier, PendingRequest>, IPendingRequestCollection
        {
            /// <summary>
            /// Makes Dispose idempotent; a second call finds it set and does nothing.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();
            /// <summary>
            /// Held for each change to the collection and for the lookup-and-remove in TryRemove
            /// and TryRemoveFirst.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _pendingRequestsLock = new object();

            private PendingRequestCollection()
            { }

            public void Submit(PendingRequest request)
            {
                request.ThrowIfNull(nameof(request));

                lock (_pendingRequestsLock)
                {
                    Add(request);
                }
            }

            public bool Cancel(TIdentifier id)
            {
                lock (_pendingRequestsLock)
                {
                    return Remove(id);
                }
            }

            public bool Complete(TResponse response)
            {
                response.ThrowIfNull(nameof(response));

                // Removal happens before completion, so a second response with the same identifier
                // finds no entry and goes to HandleResponseAsync.
                var completed = TryRemove(response.Id, out var request);
                if (completed)
                {
                    request.SetCompleted(response);
                }
                return completed;
            }

            /// <summary>
            /// Drains the collection one entry at a time, removing each under the lock before
            /// completing it. Entries submitted while this runs are also completed if the loop
            /// reaches them.
            /// </summary>
            public void CompleteAll(TResponse response)
            {
                while (TryRemoveFirst(out var request))
                {
                    request.SetCompleted(response);
                }
            }

            public void Dispose()
            {
                Dispose(true);
            }

            public static IPendingRequestCollection Create()
            {
                return new PendingRequestCollection();
            }

            /// <summary>
            /// Returns false without taking the lock when the base collection exposes no
            /// dictionary; otherwise it looks up and removes the entry as one locked step.
            /// </summary>
            private bool TryRemove(TIdentifier id, out PendingRequest request)
            {
                var dictionary = Dictionary;
                // The dictionary reference is read before the lock is taken.
                if (dictionary is null)
                {
                    request = null;
                    return false;
                }

                lock (_pendingRequestsLock)
                {
                    return dictionary.TryGetValue(id, out request) && Remove(request);
                }
            }

            /// <summary>
            /// Takes the entry at index 0 in the collection's order. Checking Count and removing
            /// happen under one lock so two callers cannot take the same entry.
            /// </summary>
            private bool TryRemoveFirst(out PendingRequest request)
            {
                lock (_pendingRequestsLock)
                {
                    if (Count > 0)
                    {
                        request = this[0];
                        RemoveItem(0);
                        return true;
                    }
                }

                request = null;
                return false;
            }

            /// <summary>
            /// Clear removes the pending entries without completing them. Their waiters end instead
            /// through cancellation of the connection token, or through their timeout.
            /// </summary>
            private void Dispose(bool disposing)
            {
                lock (_isDisposedLock)
                {
                    if (!_isDisposed)
                    {
                        if (disposing)
                        {
                            lock (_pendingRequestsLock)
                            {
                                Clear();
                            }
                        }

                        _isDisposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Bounds how many times HandleException re-raises Error for exceptions thrown by Error
        /// handlers themselves.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const uint MaxHandleExceptionRecursionCount = 10u;

        /// <summary>
        /// Copied from _cancellationTokenSource and handed to every PendingRequest. Cancelling the
        /// source in DisposeAsync ends all pending waits.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CancellationToken _cancellationToken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CancellationTokenSource _cancellationTokenSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JoinableTaskContext _context = new JoinableTaskContext();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPendingRequestCollection _pendingRequests = PendingRequestCollection.Create();
        /// <summary>
        /// Limits DisposeAsync to one caller at a time, so the disposal steps run at most once.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AsyncSemaphore _isDisposedLock = new AsyncSemaphore(1);

        /// <summary>
        /// Subscribes only to the client events that match the chosen connection types. Those are
        /// the events through which responses and closure notices reach this instance.
        /// </summary>
        protected Connection(TWebSocketClient client, ConnectionTypes types)
        {
            client.ThrowIfNull(nameof(client));

            Client = client;

            // The default (zero) value of ConnectionTypes is rejected because with it neither
            // receive handler would be attached.
            if (types == default)
            {
                throw new ArgumentException("A connection must listen for messages of any type.", nameof(types));
            }
            Types = types;

            if (Types.HasFlag(ConnectionTypes.Text))
            {
                Client.MessageReceivedAsync += MessageReceivedAsync;
            }

            if (Types.HasFlag(ConnectionTypes.Binary))
            {
                Client.BytesReceivedAsync += BytesReceivedAsync;
            }

            // Attached whatever the types are, so a closed connection always releases its waiting
            // senders.
            Client.ConnectionClosed += ConnectionClosed;

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
        }

        public TWebSocketClient Client { get; }
        public ConnectionTypes Types { get; }
        /// <summary>
        /// Only WebSocketState.Open counts as connected; Connecting, CloseSent and similar states
        /// do not.
        /// </summary>
        public bool IsConnected => Client.State == WebSocketState.Open;

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Returns true when Error handlers ran without throwing, or when there are none, which
        /// means the exception counts as handled. If a handler throws, that exception is reported
        /// through Error again with count + 1.
        /// </summary>
        private bool HandleException(Exception exception, uint count)
        {
            if (count > MaxHandleExceptionRecursionCount)
            {
                return false;
            }

            try
            {
                Error?.Invoke(this, new ErrorEventArgs(exception));
            }
            catch (Exception eventHandlerException)
            {
                // A handler exception that was itself handled makes this level return false, so
                // the caller rethrows its own original exception. For example, a handler that
                // throws once and then succeeds leads ReceivedDataAsync to rethrow the receive
                // error.
                if (HandleException(eventHandlerException, count + 1u))
                {
                    return false;
                }

                // Reached when the nested call returns false because the count limit was passed. A
                // handler that always throws is invoked for counts 0 through 10, and then its
                // exception propagates out of every level.
                throw;
            }
            return true;
        }

        private void ThrowIfNotConnected()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The WebSocket server or client is not connected.");
            }
        }

        /// <summary>
        /// Shared receive path for text and binary data: it converts the payload with the derived
        /// class's GetResponse and completes the matching pending request.
        /// </summary>
        private Task ReceivedDataAsync<TEventArgs, TData>(Func<TData, TResponse> receiver, TEventArgs e)
            where TEventArgs : IReceivedEventArgs<TData>
        {
            try
            {
                receiver.ThrowIfNull(nameof(receiver));
                e.ThrowIfNull(nameof(e));

                var response = receiver(e.Data);
                // A null response, or one whose identifier matches no waiting request, goes to
                // HandleResponseAsync as an unsolicited message.
                if (response is null || !_pendingRequests.Complete(response))
                {
                    return HandleResponseAsync(response);
                }
            }
            catch (Exception exception)
            {
                if (!HandleException(exception))
                {
                    throw;
                }
            }
            // Also returned when the exception was handled, so the client's receive loop
            // continues.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Core send path. It rejects a request that reports a SendException, requires an open
        /// connection and, when a response is needed, waits for it by identifier. Without a
        /// response it sends and returns null.
        /// </summary>
        private async Task<TResponse> SendAsync<TData>(Func<TData, CancellationToken, CancellationToken, Task> sender, IRequest<TIdentifier, TData> request, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken)
        {
            sender.ThrowIfNull(nameof(sender));
            request.ThrowIfNull(nameof(request));

            var sendException = request.SendException;
            if (sendException is not null)
            {
                throw new ArgumentException("Cannot send the specified request. See inner exception for details.", nameof(request), sendException);
            }
            ThrowIfNotConnected();

            if (request.ResponseRequired)
            {
                var id = request.Id;

                // Registered before the data is sent, so a reply that arrives before the send
                // completes still finds its entry.
                var receivedResponseSource = new PendingRequest(id, _cancellationToken);
                _pendingRequests.Submit(receivedResponseSource);
                try
                {
                    await sender(request.Data, lockCancellationToken, sendCancellationToken).GetAwaitable();
                    // Either token cancels the wait. Cancellation after the send returns null
                    // instead of throwing.
                    using var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(lockCancellationToken, sendCancellationToken);

                    var linkedCancellationToken = linkedCancellationTokenSource.Token;
                    // The entry is removed here because no one will wait on it any more; Trace
                    // records when it was already gone, for example after a reply arrived or Clear
                    // ran.
                    if (linkedCancellationToken.IsCancellationRequested)
                    {
                        if (!_pendingRequests.Cancel(id))
                        {
                            Trace.WriteLine($"Pending request cannot be canceled: {id}");
                        }
                        return default;
                    }

                    // The same timeout is used for the first wait and for each retry wait.
                    var timeout = request.Timeout;
                    using (var willWaitForCompletionTask = receivedResponseSource.WaitForCompletionAsync(timeout, linkedCancellationToken))
                    {
                        var received = await willWaitForCompletionTask.GetAwaitable();
                        if (received is not null)
                        {
                            return received;
                        }

                        // Each retry waits again on the same pending entry with the same timeout
                        // and does not send the data again. A reply that arrives late for the
                        // first attempt still completes it. The loop ends on a reply, on an
                        // exception, on cancellation, on a null completion, or when Retry turns false.
                        while (request.Retry && !linkedCancellationToken.IsCancellationRequested && !_cancellationToken.IsCancellationRequested && !receivedResponseSource.IsCompleted)
                        {
                            ThrowIfNotConnected();
                            using (var retryWillWaitForCompletionTask = receivedResponseSource.WaitForCompletionAsync(timeout, linkedCancellationToken))
                            {
                                received = await retryWillWaitForCompletionTask.GetAwaitable();
                            }
                            if (received is not null)
                            {
                                return received;
                            }
                        }

                        // Also thrown after a null completion from Clear and after cancellation
                        // during a wait, because WaitForCompletionAsync returns null in all these
                        // cases.
                        throw new TimeoutException("The request has not completed within the specified interval because either the timeout was exceeded, the request was canceled, or the WebSocket connection was closed or disposed.");
                    }
                }
                catch
                {
                    // Any failure, including the TimeoutException above, removes the pending entry
                    // so a later reply with this identifier is treated as unsolicited.
                    if (!_pendingRequests.Cancel(id))
                    {
                        Trace.WriteLine($"Pending request cannot be canceled: {id}");
                    }
                    throw;
                }
            }

            // Requests that need no response are sent without a pending entry, and null is
            // returned.
            await sender(request.Data, lockCancellationToken, sendCancellationToken).GetAwaitable();
            return default;
        }

        private Task MessageReceivedAsync(object sender, IReceivedEventArgs<string> e)
        {
            return ReceivedDataAsync<IReceivedEventArgs<string>, string>(GetResponse, e);
        }

        private Task BytesReceivedAsync(object sender, IReceivedEventArgs<byte[]> e)
        {
            return ReceivedDataAsync<IReceivedEventArgs<byte[]>, byte[]>(GetResponse, e);
        }

        /// <summary>
        /// Completes every waiting request with null, which makes their SendAsync calls end with
        /// TimeoutException.
        /// </summary>
        private void ConnectionClosed(object sender, ConnectionClosedEventArgs e)
        {
            Clear(response: null);
        }

        /// <summary>
        /// The default implementation throws, and ReceivedDataAsync reports that through
        /// HandleException. Derived classes that listen for text must override it.
        /// </summary>
        protected virtual TResponse GetResponse(string message)
        {
            var endpoint = Client.Endpoint;
            throw new ConnectionException("The method to get the response for the specified message is not overridden by the derived class but the conection is listening for text messages.", endpoint);
        }

        protected virtual TResponse GetResponse(byte[] bytes)
        {
            var endpoint = Client.Endpoint;
            throw new ConnectionException("The method to get the response for the specified bytes is not overridden by the derived class but the conection is listening for binary messages.", endpoint);
        }

        /// <summary>
        /// Receives responses that matched no pending request, including null ones. The default
        /// implementation throws synchronously, which ReceivedDataAsync catches and passes to
        /// HandleException.
        /// </summary>
        protected virtual Task HandleResponseAsync(TResponse response)
        {
            var endpoint = Client.Endpoint;
            throw new CommunicationException<TIdentifier>("Unhandled response.", endpoint, response);
        }

        /// <summary>
        /// Entry point for derived classes; it starts the recursion count at zero.
        /// </summary>
        protected bool HandleException(Exception exception)
        {
            return HandleException(exception, 0u);
        }

        public Task ConnectAsync(WebSocketEndpoint endpoint, CancellationToken cancellationToken)
        {
            return Client.ConnectAsync(endpoint, cancellationToken);
        }

        public Task ConnectAsync(WebSocketEndpoint endpoint)
        {
            return ConnectAsync(endpoint, CancellationToken.None);
        }

        /// <summary>
        /// Starts the client's receive loop. Without it, no response is processed and any wait for
        /// a reply can end only by timeout, cancellation or closure.
        /// </summary>
        public Task StartAsync(int receiveBufferSize, Func<CancellationToken> closeConnectionCancellationTokenCreator, CancellationToken cancellationToken)
        {
            return Client.ReceiveDataAsync(receiveBufferSize, closeConnectionCancellationTokenCreator, cancellationToken);
        }

        public Task StartAsync(int receiveBufferSize)
        {
            return Client.ReceiveDataAsync(receiveBufferSize);
        }

        public Task StartAsync(Func<CancellationToken> closeConnectionCancellationTokenCreator, CancellationToken cancellationToken)
        {
            return Client.ReceiveDataAsync(closeConnectionCancellationTokenCreator, cancellationToken);
        }

        public Task StartAsync()
        {
            return Client.ReceiveDataAsync();
        }

        /// <summary>
        /// Stops the client's receive loop.
        /// </summary>
        public Task StopAsync()
        {
            return Client.CancelReceiveDataAsync();
        }

        public Task AbortAsync(CancellationToken cancellationToken)
        {
            return Client.AbortAsync(cancellationToken);
        }

        public Task AbortAsync()
        {
            return AbortAsync(CancellationToken.None);
        }

        /// <summary>
        /// Does nothing when the socket is not open, so calling it on a closed connection does not
        /// throw here.
        /// </summary>
        public async Task DisconnectAsync(WebSocketCloseStatus closeStatus, string closeStatusDescription, CancellationToken cancellationToken)
        {
            if (IsConnected)
            {
                using (var closeTask = Client.CloseAsync(closeStatus, closeStatusDescription, cancellationToken))
                {
                    await closeTask.GetAwaitable();
                }
            }
        }

        public Task DisconnectAsync(WebSocketCloseStatus closeStatus, string closeStatusDescription)
        {
            return DisconnectAsync(closeStatus, closeStatusDescription, CancellationToken.None);
        }

        public Task DisconnectAsync(CancellationToken cancellationToken)
        {
            return DisconnectAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancellationToken);
        }

        public Task DisconnectAsync()
        {
            return DisconnectAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
        }

        /// <summary>
        /// The two tokens are passed through unchanged to the client's SendDataAsync and are also
        /// linked for the response wait.
        /// </summary>
        public virtual Task<TResponse> SendAsync(IRequest<TIdentifier, byte[]> request, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken)
        {
            return SendAsync<byte[]>(Client.SendDataAsync, request, lockCancellationToken, sendCancellationToken);
        }

        public virtual Task<TResponse> SendAsync(IRequest<TIdentifier, string> request, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken)
        {
            return SendAsync<string>(Client.SendDataAsync, request, lockCancellationToken, sendCancellationToken);
        }

        /// <summary>
        /// A single token becomes the lock token; the send token is CancellationToken.None.
        /// </summary>
        public virtual Task<TResponse> SendAsync(IRequest<TIdentifier, byte[]> request, CancellationToken cancellationToken)
        {
            return SendAsync(request, cancellationToken, CancellationToken.None);
        }

        public virtual Task<TResponse> SendAsync(IRequest<TIdentifier, byte[]> request)
        {
            return SendAsync(request, CancellationToken.None);
        }

        public virtual Task<TResponse> SendAsync(IRequest<TIdentifier, string> request, CancellationToken cancellationToken)
        {
            return SendAsync(request, cancellationToken, CancellationToken.None);
        }

        public Task<TResponse> SendAsync(IRequest<TIdentifier, string> request)
        {
            return SendAsync(request, CancellationToken.None);
        }

        /// <summary>
        /// Completes every pending request with the given value, which may be null, removing each
        /// one first.
        /// </summary>
        public void Clear(TResponse response)
        {
            _pendingRequests.CompleteAll(response);
        }

        /// <summary>
        /// Falls back to "Connected" when the client has no endpoint value.
        /// </summary>
        public override string ToString()
        {
            if (IsConnected)
            {
                var webSocketEndpoint = Client.Endpoint;
                return webSocketEndpoint.HasValue ? webSocketEndpoint.Value.ToString() : "Connected";
            }
            return "Not connected";
        }

        /// <summary>
        /// Asks the client rather than this instance's own flag.
        /// </summary>
        public Task<bool> IsDisposedAsync()
        {
            return Client.IsDisposedAsync();
        }

        /// <summary>
        /// Disposes the client first, then clears the pending requests, then cancels the connection
        /// token. Cancelling the token wakes any remaining waiters, whose SendAsync calls then
        /// throw TimeoutException.
        /// </summary>
        protected virtual async ValueTask DisposeAsync(bool disposing)
        {
            using (var enterTask = _isDisposedLock.EnterAsync())
            using (await enterTask.GetAwaitable())
            {
                if (!_isDisposed)
                {
                    await Client.DisposeAsync().GetAwaitable();

                    _pendingRequests.Dispose();

                    // Cancel must run before Dispose, because a disposed source can no longer be
                    // cancelled.
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();

                    _context.Dispose();
                    _isDisposed = true;
                }
            }
        }

        public ValueTask DisposeAsync()
        {
            return DisposeAsync(true);
        }

        /// <summary>
        /// The synchronous path runs the asynchronous disposal and blocks until it finishes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            var disposeTask = DisposeAsync(disposing);
            disposeTask.WaitForCompletion();
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
