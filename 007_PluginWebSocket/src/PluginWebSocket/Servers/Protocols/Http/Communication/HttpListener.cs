/*
 * Wraps System.Net.HttpListener behind IListener, choosing the http or https scheme from the
 * protocol. It binds either a fixed port or the first port in a range that is not already taken. A
 * ReaderWriterLockSlim guards the inner listener and _port, because TryStart can replace the inner
 * listener with a new one. Start must succeed before BeginRetrieveRequest and EndRetrieveRequest
 * are used, and each accepted context comes back wrapped in an HttpRequest.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Protocols.Http.Communication
{
    internal sealed class HttpListener : IListener<HttpConfiguration, HttpRequest>
    {
        #region Fields and constants (private)

        /// <summary>
        /// -2147467259 equals the HResult 0x80004005 (E_FAIL).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int ErrorRegistrationExists = -2147467259;

        /// <summary>
        /// Compared against NativeErrorCode to treat a start failure as a port conflict rather than
        /// a fatal error.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int ErrorAlreadyExists = 183;

        /// <summary>
        /// Not readonly because TryStart swaps in a fresh instance after a start that failed on a
        /// port conflict.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Net.HttpListener _listener;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _scheme;

        /// <summary>
        /// Holds the constructor port, where 0 means "search the range", until TryStart records the
        /// port that actually started.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort _port;

        /// <summary>
        /// Start holds this lock in upgradeable read mode while TryStart takes write mode inside
        /// it, so only one thread can be starting at a time.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReaderWriterLockSlim _listenerLock = new();
        #endregion

        #region Constructors (public)

        public HttpListener(WebSocketProtocol protocol, IPAddress address, ushort port, Internals.Limits.Range<ushort> portRange)
        {
            _listener = new();

            switch (protocol)
            {
                case WebSocketProtocol.WebSocket:
                    _scheme = "http";
                    break;
                case WebSocketProtocol.WebSocketSecure:
                    _scheme = "https";
                    break;
                default:
                    throw new ArgumentException("The specified WebSocket protocol is unknown.", nameof(protocol));
            }

            _port = port;
            // The configuration keeps a reference back to this listener, so its Endpoint and
            // RetrievePort read the live Port property.
            Configuration = new(this, protocol, address, portRange);
        }

        #endregion

        #region Properties (public)

        public ushort Port
        {
            get
            {
                _listenerLock.EnterReadLock();
                try { return _port; } finally { _listenerLock.ExitReadLock(); }
            }
        }

        public bool IsListening
        {
            get
            {
                _listenerLock.EnterReadLock();
                try { return _listener.IsListening; } finally { _listenerLock.ExitReadLock(); }
            }
        }

        public HttpConfiguration Configuration { get; }
        #endregion

        #region Methods (public)

        public void Start()
        {
            _listenerLock.EnterUpgradeableReadLock();
            try
            {
                // RetrievePort returns this listener's own Port, so a value of 0 means no fixed
                // port was given.
                var port = Configuration.RetrievePort();
                if (port == default)
                {
                    var portRange = Configuration.RetrievePortRange();

                    // Tries each port of the range in steps of one and stops at the first success.
                    // Example: with 8000–8002 and 8000 taken, TryStart returns the conflict for
                    // 8000 and creates a new listener, then 8001 starts and _port becomes 8001.
                    foreach (var callPort in portRange.GetEnumerable(i => Convert.ToUInt16(i + 1)))
                    {
                        var exception = TryStart(callPort);

                        if (exception is null) break;
                    }

                    // When every port conflicted, the inner listener is the last fresh, unstarted
                    // one, so IsListening is false.
                    if (!_listener.IsListening)
                        throw new InvalidOperationException("Cannot find a free port number inside the specified range.");
                }
                else
                {
                    // With a fixed port there is no fallback. A port conflict comes back from
                    // TryStart and is rethrown here, and other failures are already thrown inside
                    // TryStart.
                    var exception = TryStart(port);

                    if (exception != null) throw exception;
                }
            }
            finally
            {
                _listenerLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Stop, Close and Abort pass straight to the inner listener under the write lock, so they
        /// cannot overlap a TryStart that is replacing it.
        /// </summary>
        public void Stop()
        {
            _listenerLock.EnterWriteLock();
            try { _listener.Stop(); } finally { _listenerLock.ExitWriteLock(); }
        }

        public void Close()
        {
            _listenerLock.EnterWriteLock();
            try { _listener.Close(); } finally { _listenerLock.ExitWriteLock(); }
        }

        public void Abort()
        {
            _listenerLock.EnterWriteLock();
            try { _listener.Abort(); } finally { _listenerLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Starts an asynchronous wait for the next context on whichever inner listener is current
        /// when the call is made.
        /// </summary>
        public IAsyncResult BeginRetrieveRequest(AsyncCallback callback, object state)
        {
            _listenerLock.EnterWriteLock();
            try { return _listener.BeginGetContext(callback, state); } finally { _listenerLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Completes the wait and wraps the HttpListenerContext in an HttpRequest.
        /// </summary>
        public HttpRequest EndRetrieveRequest(IAsyncResult asyncResult)
        {
            _listenerLock.EnterWriteLock();
            try { return new(_listener.EndGetContext(asyncResult)); } finally { _listenerLock.ExitWriteLock(); }
        }
        #endregion

        #region ...

        /// <summary>
        /// Returns null on success and the exception on a port conflict. Any other
        /// HttpListenerException is thrown.
        /// </summary>
        private Exception? TryStart(ushort port)
        {
            _listenerLock.EnterWriteLock();
            try
            {
                _listener.Prefixes.Clear();
                _listener.Prefixes.Add($"{_scheme}://{Configuration.RetrieveAddress()}:{port}/");

                try
                {
                    _listener.Start();
                    // _port is updated only after Start succeeds, so a failed attempt leaves the
                    // previous value in place.
                    _port = port;
                    return default;
                }
                catch (HttpListenerException exception)
                {
                    if (exception.HResult == ErrorRegistrationExists || exception.NativeErrorCode == ErrorAlreadyExists)
                    {
                        // A listener whose start failed stays closed, so the next port gets a new one.
                        _listener = new();
                        return exception;
                    }
                    // Errors that are not conflicts propagate to the caller, and the finally block
                    // still releases the write lock.
                    throw;
                }
            }
            finally
            {
                _listenerLock.ExitWriteLock();
            }
        }

        #endregion
    }
}
