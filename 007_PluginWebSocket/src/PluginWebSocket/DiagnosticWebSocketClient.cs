/*
 * Wraps a WebSocket client so that each overridden operation and callback writes diagnostic lines
 * to a TextWriter around a call to the base implementation. Most overrides open a
 * DiagnosticStreamWriter in a using block. It writes a START line with a fresh hexadecimal id, the
 * base call runs inside the block, and leaving the block writes a COMPLETE line with the same id,
 * even when the base call throws. The non-generic static class builds every line and pads the
 * START prefix and the mode name so that details begin in one column. Each instance keeps its own
 * id counter, synchronized writer and disposed flag, and DisposeAsync disposes the writer after
 * the final Destructor COMPLETE line.
 */
using Microsoft.VisualStudio.Threading;
using PluginWebSocket.Clients;
using PluginWebSocket.Clients.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Internals.Synchronization.Properties.Concurrent.Threading;
using Internals.Synchronization.Tasks.Extensions;

namespace PluginWebSocket
{
    /// <summary>
    /// Being non-generic, its static lengths and format strings are computed once and shared by
    /// every DiagnosticWebSocketClient&lt;TWebSocket&gt;, whatever TWebSocket is.
    /// </summary>
    public static class DiagnosticWebSocketClient
    {
        #region Private data members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int IdentifierLength = 8;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string Separator = ": ";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PrefixComplete = "COMPLETE" + Separator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PrefixStart = "START" + Separator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string s_identifierFormatString = "X" + IdentifierLength;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string s_paddedPrefixStart = PrefixStart.PadRight(PrefixComplete.Length);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_prefixLength = CalculatePrefixLength();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int s_suffixLength = CalculateSuffixLength();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Encoding s_utf8 = Encoding.UTF8;

        #endregion
        #region Public and private static properties

        /// <summary>
        /// Width of the longest text that can come before the details: the bracketed prefix plus
        /// the padded mode field.
        /// </summary>
        public static int MaxPrefixLength => s_prefixLength + s_suffixLength;

        #endregion
        #region Private static methods

        private static int CalculatePrefixLength()
        {
            // 10 for "COMPLETE: ", 8 hex digits, and 3 for "(" and ") ", giving 21.
            var result = PrefixComplete.Length + IdentifierLength + 3;

            return result;
        }

        private static int CalculateSuffixLength()
        {
            var modes = Enum.GetNames(typeof(WriteMode));
            // Longest WriteMode name plus ": ". Every padded mode field gets this width, so adding
            // a longer enum member widens every line.
            var result = modes.Max(s => s.Length) + Separator.Length;

            return result;
        }

        private static string ToString(object details)
        {
            // A null result makes CreateMessage print the bare mode name, with no separator or
            // padding.
            if (details == null)
                return null;

            var detailsString = details as string;
            if (detailsString != null)
                return detailsString;

            var contentBytes = details as byte[];
            // Byte payloads are decoded as UTF-8, and invalid sequences come out as replacement
            // characters rather than throwing.
            if (contentBytes != null)
                return s_utf8.GetString(contentBytes);

            if (details is int)
            {
                // Any boxed int is reported as a receive buffer size. ReceiveDataAsync is the only
                // caller here that passes an int, and boxed enums such as the CloseMode value do
                // not match this test.
                var receiveBufferSize = (int)details;
                return "Receive buffer size is " + receiveBufferSize + " bytes.";
            }

            // Everything else, such as exceptions, endpoints, close details and enum values, is
            // printed with its own ToString.
            return details.ToString();
        }

        private static string FormatMode(WriteMode mode)
        {
            var text = mode + Separator;
            // Pads "Mode: " to the common suffix width, so the details of all lines start in the
            // same column.
            var result = text.PadRight(s_suffixLength);

            return result;
        }

        internal static string CreateMessage(WriteMode mode, object details, uint id, bool complete)
        {
            // Example: mode Connect, details "x", id 26 and complete false give "(START:
            // 0000001A) Connect: ", padded to the suffix width, followed by "x". Null details with
            // complete true give "(COMPLETE: 0000001A) Connect".
            var detailsString = ToString(details);
            var result = "("
                + (complete ? PrefixComplete : s_paddedPrefixStart)
                + id.ToString(s_identifierFormatString)
                + ") "
                + (detailsString == null ? mode.ToString() : FormatMode(mode))
                + detailsString;

            return result;
        }

        #endregion
    }

    internal class DiagnosticWebSocketClient<TWebSocket> : WebSocketClient<TWebSocket>
        where TWebSocket : WebSocket
    {
        #region DiagnosticStreamWriter private sealed class

        /// <summary>
        /// Logs one paired operation. The constructor writes the START line with a new id and the
        /// details, and Dispose writes the COMPLETE line with the same id and no details. The lock
        /// and flag make sure the COMPLETE line is written at most once, even when Dispose is
        /// called repeatedly or from two threads.
        /// </summary>
        private sealed class DiagnosticStreamWriter : IDisposable
        {
            #region Private data members

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly DiagnosticWebSocketClient<TWebSocket> _client;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly uint _id;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly WriteMode _mode;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();

            #endregion
            #region Constructors and destructors

            public DiagnosticStreamWriter(DiagnosticWebSocketClient<TWebSocket> client, WriteMode mode, object details)
            {
                _client = client ?? throw new ArgumentNullException(nameof(client));

                _mode = mode;
                _id = _client.GenerateId();

                _client.WriteLine(mode, details, _id, complete: false);
            }

            #endregion
            #region Implementing IDisposable interface

            public void Dispose()
            {
                Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                lock (_isDisposedLock)
                    if (!_isDisposed)
                    {
                        if (disposing)
                            _client.WriteLine(_mode, details: null, _id, complete: true);

                        _isDisposed = true;
                    }
            }

            #endregion
        }

        #endregion
        #region WebSocketCloseDetails private sealed class

        /// <summary>
        /// Bundles a close status and its description into one details object, and its ToString is
        /// what CreateMessage prints.
        /// </summary>
        private sealed class WebSocketCloseDetails
        {
            #region Private data members

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly WebSocketCloseStatus _closeStatus;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _closeStatusDescription;

            #endregion
            #region Constructors and destructors

            private WebSocketCloseDetails(WebSocketCloseStatus closeStatus, string closeStatusDescription)
            {
                _closeStatus = closeStatus;
                _closeStatusDescription = closeStatusDescription;
            }

            #endregion
            #region Public methods

            public static object Create(WebSocketCloseStatus closeStatus, string closeStatusDescription)
            {
                var result = new WebSocketCloseDetails(closeStatus, closeStatusDescription);

                return result;
            }

            public override string ToString()
            {
                // Example: description "bye" with NormalClosure prints "bye (NormalClosure)". A
                // null or empty description prints only the status name.
                if (!string.IsNullOrEmpty(_closeStatusDescription))
                {
                    var result = string.Format("{0} ({1})", _closeStatusDescription, _closeStatus);

                    return result;
                }

                {
                    var result = _closeStatus.ToString();

                    return result;
                }
            }

            #endregion
        }

        #endregion
        #region Private data members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TextWriter _writer;
        /// <summary>
        /// Last id handed out. It starts at 0, so the first pair gets id 1, and id 0 stays free for
        /// the unpaired lines written with WriteLine's default id.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _atomicId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AsyncAdvancedThreadSafeProperty<bool> _isDisposed = new AsyncAdvancedThreadSafeProperty<bool>(false);

        #endregion
        #region Constructors and destructors

        public DiagnosticWebSocketClient(TWebSocket webSocket, WebSocketEndpoint? endpoint, object client, TextWriter writer) : base(webSocket, endpoint, client)
        {
            // Pairs from concurrent operations can write from different threads. The synchronized
            // wrapper serializes each call, so lines do not interleave.
            _writer = TextWriter.Synchronized(writer);

            // Written once with id 0 and no pair, since construction has no COMPLETE step.
            WriteLine(WriteMode.Constructor, (endpoint == null) ? "Not connected." : ("Connected to: " + endpoint.Value));
        }

        public DiagnosticWebSocketClient(TWebSocket webSocket, WebSocketEndpoint? endpoint, TextWriter writer) : this(webSocket, endpoint, null, writer)
        {
        }

        #endregion
        #region Public and internal properties

        public override WebSocketCloseMode CloseMode
        {
            get { return base.CloseMode; }
            set
            {
                // The base setter runs between a START line showing the new value and its COMPLETE
                // line.
                using (WriteLines(WriteMode.CloseMode, value))
                    base.CloseMode = value;
            }
        }

        #endregion
        #region Private methods

        private void WriteLine(WriteMode mode, object details = null, uint id = 0, bool complete = false)
        {
            var message = DiagnosticWebSocketClient.CreateMessage(mode, details, id, complete);

            _writer.WriteLine(message);
        }

        private IDisposable WriteLines(WriteMode mode, object details = null)
        {
            return new DiagnosticStreamWriter(this, mode, details);
        }

        private uint GenerateId()
        {
            unchecked
            {
                // Interlocked.Increment returns the new value atomically, so concurrent callers
                // get distinct ids. Past int.MaxValue it wraps to int.MinValue, which the
                // unchecked cast turns into 2147483648. Ids therefore keep rising as uint until
                // they reach 0 again after 2^32 calls.
                return (uint)Interlocked.Increment(ref _atomicId);
            }
        }

        private bool InvokeConnectionChangedCore(bool isAlive)
        {
            using (WriteLines(WriteMode.ConnectionChanged, "Is alive: " + (isAlive ? "Yes" : "No")))
            {
                var result = base.InvokeConnectionChanged(isAlive);

                return result;
            }
        }

        #endregion
        #region Protected or internal methods

        internal override async Task InvokeMessageReceivedAsync(string message)
        {
            // The START line is written before the base task starts, and both usings close only
            // after the await. COMPLETE therefore follows the handling of the message, whether it
            // succeeds or faults. The other async overrides follow the same pattern, except
            // IsDisposedAsync and DisposeAsync.
            using (WriteLines(WriteMode.MessageReceived, message))
            using (var invokeMessageReceivedTask = base.InvokeMessageReceivedAsync(message))
                await invokeMessageReceivedTask
                    .GetAwaitable();
        }

        internal override async Task InvokeBytesReceivedAsync(byte[] bytes)
        {
            // Bytes are logged through the UTF-8 decoding in ToString, so binary payloads appear
            // as decoded text.
            using (WriteLines(WriteMode.BytesReceived, bytes))
            using (var invokeBytesReceivedTask = base.InvokeBytesReceivedAsync(bytes))
                await invokeBytesReceivedTask
                    .GetAwaitable();
        }

        internal override async Task InvokeCloseReceivedAsync(WebSocketCloseStatus closeStatus, string closeStatusDescription)
        {
            // The close status and description are wrapped in one object so that they print as
            // "description (status)".
            using (WriteLines(WriteMode.CloseReceived, WebSocketCloseDetails.Create(closeStatus, closeStatusDescription)))
            using (var invokeCloseReceivedTask = base.InvokeCloseReceivedAsync(closeStatus, closeStatusDescription))
                await invokeCloseReceivedTask
                    .GetAwaitable();
        }

        internal override void InvokeConnectionClosed(bool aborted)
        {
            using (WriteLines(WriteMode.ConnectionClosed, aborted ? "Aborted" : "Closed"))
                base.InvokeConnectionClosed(aborted);
        }

        internal override bool InvokeConnectionChanged(bool isAlive)
        {
            // The pair written by InvokeConnectionChangedCore closes first, so the output is
            // START, COMPLETE and then the unpaired "Check alive" line reporting the base result
            // with id 0.
            var result = InvokeConnectionChangedCore(isAlive);

            WriteLine(WriteMode.ConnectionChanged, "Check alive: " + (result ? "Yes" : "No"));

            return result;
        }

        internal override void InvokeReceiveDataCompleted(Task receiveDataTask)
        {
            using (WriteLines(WriteMode.ReceiveDataCompleted))
                base.InvokeReceiveDataCompleted(receiveDataTask);
        }

        internal override void InvokeError(Exception exception)
        {
            using (WriteLines(WriteMode.Error, exception))
                base.InvokeError(exception);
        }

        internal override void InvokeDisposed()
        {
            using (WriteLines(WriteMode.Disposed))
                base.InvokeDisposed();
        }

        #endregion
        #region Implementing IWebSocket interface

        public override async Task ConnectAsync(WebSocketEndpoint endpoint, CancellationToken cancellationToken)
        {
            using (WriteLines(WriteMode.Connect, endpoint))
            using (var connectTask = base.ConnectAsync(endpoint, cancellationToken))
                await connectTask
                    .GetAwaitable();
        }

        public override async Task AbortAsync(CancellationToken cancellationToken)
        {
            using (WriteLines(WriteMode.Abort))
            using (var abortTask = base.AbortAsync(cancellationToken))
                await abortTask
                    .GetAwaitable();
        }

        public override async Task CloseAsync(WebSocketCloseStatus closeStatus, string closeStatusDescription, CancellationToken cancellationToken)
        {
            using (WriteLines(WriteMode.Close, WebSocketCloseDetails.Create(closeStatus, closeStatusDescription)))
            using (var closeTask = base.CloseAsync(closeStatus, closeStatusDescription, cancellationToken))
                await closeTask
                    .GetAwaitable();
        }

        public override async Task SendDataAsync(byte[] bytes, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken)
        {
            using (WriteLines(WriteMode.SendBytes, bytes))
            using (var sendDataTask = base.SendDataAsync(bytes, lockCancellationToken, sendCancellationToken))
                await sendDataTask
                    .GetAwaitable();
        }

        public override async Task SendDataAsync(string message, CancellationToken lockCancellationToken, CancellationToken sendCancellationToken)
        {
            using (WriteLines(WriteMode.SendMessage, message))
            using (var sendDataTask = base.SendDataAsync(message, lockCancellationToken, sendCancellationToken))
                await sendDataTask
                    .GetAwaitable();
        }

        public override async Task ReceiveDataAsync(int receiveBufferSize, Func<CancellationToken> closeConnectionCancellationTokenCreator, CancellationToken cancellationToken)
        {
            // The int argument is printed as "Receive buffer size is N bytes." by ToString.
            using (WriteLines(WriteMode.ReceiveData, receiveBufferSize))
            using (var receiveDataTask = base.ReceiveDataAsync(receiveBufferSize, closeConnectionCancellationTokenCreator, cancellationToken))
                await receiveDataTask
                    .GetAwaitable();
        }

        public override async Task CancelReceiveDataAsync()
        {
            using (WriteLines(WriteMode.CancelReceiveData))
            using (var cancelReceiveDataTask = base.CancelReceiveDataAsync())
                await cancelReceiveDataTask
                    .GetAwaitable();
        }

        public override async Task<bool> IsDisposedAsync()
        {
            // Both checks start at once, and the result is true only when the base reports
            // disposed and this wrapper's own flag is set. The flag task's result is awaited only
            // when the base check returns true.
            using (var isDisposedTask = base.IsDisposedAsync())
            using (var getSafeValueTask = _isDisposed.GetSafeValueAsync())
            {
                var result = await isDisposedTask.GetAwaitable();
                if (result)
                    result = await getSafeValueTask.GetAwaitable();

                return result;
            }
        }

        protected override async ValueTask DisposeAsync(bool disposing)
        {
            // Re-entry guard: if this lock is already reported as held when DisposeAsync starts,
            // disposal is under way, so it throws instead of trying to take the lock again.
            var valueLock = _isDisposed.ValueLock;
            if (valueLock.IsUpgradeableReadLockHeld)
                throw new InvalidOperationException("Cannot dispose the WebSocket client while disposing.");

            await using (await valueLock.UpgradeableReadLockAsync(default))
            {
                // A later call sees the flag set by the first completed disposal and returns
                // without writing any lines.
                if (_isDisposed.UnsafeValue)
                    return;

                using (WriteLines(WriteMode.Destructor))
                    await base.DisposeAsync(disposing)
                        .GetAwaitable();

                // The writer is disposed only after the Destructor COMPLETE line, which still
                // needs it. With disposing false it stays open.
                if (disposing)
                    _writer.Dispose();

                // The flag is set last, so IsDisposedAsync can report true only after the base
                // dispose and the writer disposal have finished.
                using (var setIsDisposedTask = _isDisposed.SetSafeValueAsync(true))
                    await setIsDisposedTask
                        .GetAwaitable();
            }
        }

        #endregion
    }
}
