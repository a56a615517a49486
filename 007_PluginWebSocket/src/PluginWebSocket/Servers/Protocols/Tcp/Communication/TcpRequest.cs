/*
 * Reads the raw HTTP upgrade request from a TcpClient once, caches the bytes, and performs the
 * WebSocket opening handshake on them. IsWebSocketRequest parses the cached message and caches its
 * verdict. AcceptWebSocket relies on that verdict, then computes the Sec-WebSocket-Accept value,
 * writes the 101 response and wraps the same client in a TcpConnection. The static helpers split a
 * message into CRLF lines and find headers by case-insensitive prefix, and the instance overloads
 * feed them the cached message. Separate locks guard the buffer, the verdict, acceptance and
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Common;

namespace PluginWebSocket.Servers.Protocols.Tcp.Communication
{
    public sealed class TcpRequest : IRequest<TcpConnection>, IDisposable
    {
        #region Fields and constants (private)

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Encoding s_utf8 = Encoding.UTF8;

        /// <summary>
        /// Used only for the first read triggered by IsWebSocketRequest. Once the bytes are cached,
        /// no timeout is applied again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly TimeSpan s_defaultTimeoutReadData = TimeSpan.FromSeconds(10);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string EndOfLine = "\r\n";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string NameValueSeparator = ": ";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string HeaderUpgradeWebSocket = "Upgrade: websocket";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string HeaderConnectionUpgrade = "Connection: Upgrade";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string HeaderNameSecWebSocketKey = "Sec-WebSocket-Key";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string HeaderNameSecWebSocketProtocol = "Sec-WebSocket-Protocol";
        /// <summary>
        /// Fixed GUID defined by the WebSocket protocol, appended to the client key before hashing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string SecWebSocketKeyGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TcpClient _client;

        /// <summary>
        /// Null until the first GetRequestBytes call, then exactly the bytes of that single read,
        /// trimmed to their length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _buffer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _bufferLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _clientLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        /// <summary>
        /// Set only after the response has been written, so a write that throws leaves it false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isWebSocketAccepted = false;

        /// <summary>
        /// Null means the request has not been evaluated yet. Once set, the answer is reused.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool? _isWebSocketRequest;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isWebSocketRequestLock = new object();

        #endregion

        #region Constructors (internal)

        internal TcpRequest(TcpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        #endregion

        #region Methods (public)

        #region IDisposable

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region IRequest<...>

        public bool IsWebSocketRequest
        {
            get
            {
                lock (_isWebSocketRequestLock)
                {
                    if (!_isWebSocketRequest.HasValue)
                    {
                        // The first evaluation may block for up to ten seconds on the read. Later
                        // calls reuse the cached bytes.
                        var request = GetRequestMessage(s_defaultTimeoutReadData);
                        var upgradeFound = false;
                        var connectionFound = false;
                        var webSocketKeyFound = false;
                        // Headers other than Connection are matched by prefix and without regard
                        // to case, so "Upgrade: websocket" also matches a longer value that starts
                        // with those words. Connection is matched by its comma-separated tokens.
                        foreach (var header in GetRequestHeaders(request))
                        {
                            if (header.StartsWith(HeaderUpgradeWebSocket, StringComparison.OrdinalIgnoreCase))
                            {
                                // A repeated header throws instead of returning false. Because
                                // _isWebSocketRequest is not yet set when that happens, the next
                                // call parses the request again and throws again.
                                if (upgradeFound)
                                    throw new InvalidOperationException("Header 'Upgrade: websocket' not found.",
                                        new WebSocketException(WebSocketError.HeaderError, request));

                                upgradeFound = true;
                            }
                            else if (IsConnectionUpgradeHeader(header))
                            {
                                if (connectionFound)
                                    throw new InvalidOperationException("Header 'Connection: Upgrade' not found.",
                                        new WebSocketException(WebSocketError.HeaderError, request));

                                connectionFound = true;
                            }
                            else if (header.StartsWith(HeaderNameSecWebSocketKey, StringComparison.OrdinalIgnoreCase))
                            {
                                if (webSocketKeyFound)
                                    throw new InvalidOperationException("Header 'Sec-WebSocket-Key' not found.",
                                        new WebSocketException(WebSocketError.HeaderError, request));

                                webSocketKeyFound = true;
                            }
                        }

                        // All three headers must be present. For example, a request that lacks
                        // Sec-WebSocket-Key caches false. The request line, such as "GET /
                        // HTTP/1.1", matches none of the checks.
                        _isWebSocketRequest = upgradeFound && connectionFound && webSocketKeyFound;
                    }

                    return _isWebSocketRequest.Value;
                }
            }
        }

        /// <remarks>
        /// Accept the WebSocket connection.
        /// <para>
        /// Create SHA1 hash string composed of Base64 string (on "Sec-WebSocket-Key")
        /// and the response GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11".
        /// </para>
        /// <para>
        /// Get a UTF8 bytes of the response.
        /// </para>
        /// <para>
        /// Send to the client the response bytes.
        /// </para>
        /// </remarks>
        TcpConnection IRequest<TcpConnection>.AcceptWebSocket(RequestOptions requestOptions, CancellationToken cancellationToken)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(requestOptions, nameof(requestOptions));

            #region Validate settings

            var subProtocol = requestOptions.SubProtocol;
            // An empty sub-protocol is rejected because null already means "echo the client's
            // first offered value, if any". An empty value would write a blank
            // Sec-WebSocket-Protocol line.
            if (subProtocol == string.Empty)
                throw new ArgumentException("Empty string is not a valid sub protocol value. Please use 'null' to specify no value.", nameof(requestOptions));

            // This may trigger the initial read with the ten-second default, before AcceptTimeout
            // is used anywhere.
            if (!IsWebSocketRequest) throw new WebSocketException(WebSocketError.NotAWebSocket);

            #endregion

            // Serializes accepts, so two concurrent calls cannot both write a handshake to the
            // same client.
            lock (_clientLock)
            {
                if (_isWebSocketAccepted)
                    throw new InvalidOperationException("The WebSocket has already been accepted.");

                // The client options are applied before the handshake is written.
                _client.ReceiveBufferSize = requestOptions.ReceiveBufferSize;
                _client.KeepAliveInterval = requestOptions.KeepAliveInterval;
                _client.KeepAliveTime = requestOptions.KeepAliveTime;

                // IsWebSocketRequest has already filled the buffer, so this reuses the cached
                // bytes and AcceptTimeout does not limit this read.
                var headers = GetRequestHeaders(requestOptions.AcceptTimeout);

                #region Step #1

                // Returns the text after "Sec-WebSocket-Key: ". The earlier check guarantees the
                // header exists, so the throw path here is a safeguard.
                var key = GetRequestHeaderValue(HeaderNameSecWebSocketKey, headers, true);

                #endregion

                #region Step #2

                string responseKey;
                using (var sha1 = SHA1.Create())
                {
                    // The key is used untrimmed. It is joined with the GUID, UTF-8 encoded and
                    // hashed to 20 bytes, and those 20 bytes become a 28-character Base64 string
                    // ending in one '='.
                    var combinedKey = key + SecWebSocketKeyGuid;
                    var bytes = s_utf8.GetBytes(combinedKey);
                    var hash = sha1.ComputeHash(bytes);
                    responseKey = Convert.ToBase64String(hash);
                }

                #endregion

                #region Step #3

                // A sub-protocol from the options wins. Otherwise the first value of the client's
                // comma-separated header is echoed back.
                string? protocol = subProtocol ?? GetRequestHeaderValue(HeaderNameSecWebSocketProtocol, headers, false)?.Split(',')[0].Trim();
                // The chosen value is stored on the client, or null when neither side named one.
                // For example, a client header of "chat, superchat" with no option set gives
                // "chat".
                _client.SubProtocol = protocol;

                var responseBuilder = new StringBuilder();

                // The join puts CRLF between the status line and the three headers. The last
                // element carries its own CRLF, so the optional protocol line can follow it
                // directly.
                responseBuilder.Append(string.Join(EndOfLine,
                    "HTTP/1.1 101 Switching Protocols",
                    HeaderUpgradeWebSocket,
                    HeaderConnectionUpgrade,
                    $"{"Sec-WebSocket-Accept"}{NameValueSeparator}{responseKey}{EndOfLine}"));

                if (protocol is not null)
                    responseBuilder.Append($"{HeaderNameSecWebSocketProtocol}{NameValueSeparator}{protocol}{EndOfLine}");

                // This blank line ends the header block. Without it the client would keep waiting
                // for more headers.
                responseBuilder.Append(EndOfLine);

                #endregion

                #region Step #4

                var response = responseBuilder.ToString();

                // The response is sent with AcceptTimeout and the token. If the write throws, the
                // request is not marked accepted.
                _client.Write(response, s_utf8, requestOptions.AcceptTimeout, cancellationToken);

                #endregion

                #region Step #5

                // The connection takes over the same client object that this request reads from
                // and disposes.
                var connection = new TcpConnection(_client);
                _isWebSocketAccepted = true;
                return connection;
                #endregion
            }
        }

        #endregion

        #region ...

        /// <summary>
        /// Validate that the specified value is qualified to be part of a header name.
        /// <para>An exception will be thrown either if the value is qualified but could not get validated.</para>
        /// </summary>
        /// <param name="name">
        /// A <see langword="string"/> value that representing any character which could be part of a header name.
        /// </param>
        /// <exception cref="ArgumentException"/>
        private static void ValidateHeaderName(string name)
        {
            // For example, "Sec-WebSocket-Key" passes and "Host:" fails on the colon.
            // char.IsLetterOrDigit also accepts letters outside ASCII.
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(name, nameof(name));

            foreach (var character in name)
            {
                if (char.IsLetterOrDigit(character) || character.Equals('-')) continue;
                throw new ArgumentException("The name of the HTTP header must not contains any characters other than letters, digits and hyphens.", nameof(name));
            }
        }

        /// <summary>
        /// Splits on CRLF and drops empty entries, so the blank line that ends the headers
        /// disappears and the request line comes first. For example, "GET / HTTP/1.1\r\nHost:
        /// x\r\n\r\n" gives ["GET / HTTP/1.1", "Host: x"]. An empty message throws.
        /// </summary>
        public static string[] GetRequestHeaders(string message)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(message, nameof(message));

            return message.Split(new[] { EndOfLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Matches by case-insensitive prefix of the whole line without looking for a colon, and
        /// returns true on the first hit.
        /// </summary>
        public static bool ContainsRequestHeader(string name, IEnumerable<string> headers)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(headers, nameof(headers));

            ValidateHeaderName(name);

            foreach (var header in headers)
            {
                if (header.StartsWith(name, StringComparison.OrdinalIgnoreCase)) return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the first line whose prefix is the name. It removes "name: " when that form is
        /// present, and otherwise removes only the name, so "Name:value" yields ":value".
        /// </summary>
        public static string? GetRequestHeaderValue(string name, IEnumerable<string> headers, bool throwOnError = false)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(headers, nameof(headers));

            ValidateHeaderName(name);

            foreach (var header in headers)
            {
                if (!header.StartsWith(name, StringComparison.OrdinalIgnoreCase)) continue;

                var nameValue = name + NameValueSeparator;

                if (header.StartsWith(nameValue, StringComparison.OrdinalIgnoreCase))
                    return header.Remove(0, nameValue.Length);

                return header.Remove(0, name.Length);
            }

            // With throwOnError a missing header raises a WebSocketException carrying the name.
            // Without it the method returns null.
            if (throwOnError) throw new WebSocketException(WebSocketError.HeaderError, name);

            return default;
        }

        /// <summary>
        /// Only the first caller reads from the client. Later callers get the cached array,
        /// whatever timeout they pass. A read of zero bytes caches an empty array, and
        /// GetRequestHeaders then throws on the empty message.
        /// </summary>
        public byte[] GetRequestBytes(TimeSpan timeout)
        {
            lock (_bufferLock)
            {
                if (_buffer is null)
                {
                    var result = _client.Read(timeout, out var buffer);
                    Array.Resize(ref buffer, result);
                    _buffer = buffer;
                }
            }

            return _buffer;
        }

        public string GetRequestMessage(TimeSpan timeout) => s_utf8.GetString(GetRequestBytes(timeout));
        public string[] GetRequestHeaders(TimeSpan timeout) => GetRequestHeaders(GetRequestMessage(timeout));
        public bool ContainsRequestHeader(string name, TimeSpan timeout) => ContainsRequestHeader(name, GetRequestHeaders(timeout));
        public string? GetRequestHeaderValue(string name, TimeSpan timeout, bool throwOnError = false) => GetRequestHeaderValue(name, GetRequestHeaders(timeout), throwOnError);
        #endregion

        #endregion

        #region Methods (private)

        /// <summary>
        /// The name is the text before the first colon, trimmed and compared without regard to
        /// case. The value is then split on commas. For example, "Connection: keep-alive, Upgrade"
        /// returns true, while "Connection: keep-alive" returns false.
        /// </summary>
        private static bool IsConnectionUpgradeHeader(string header)
        {
            var separator = header.IndexOf(':');
            if (separator < 0 || !header.Substring(0, separator).Trim().Equals("Connection", StringComparison.OrdinalIgnoreCase))
                return false;

            foreach (var token in header.Substring(separator + 1).Split(','))
            {
                if (token.Trim().Equals("Upgrade", StringComparison.OrdinalIgnoreCase)) return true;
            }

            return false;
        }

        /// <summary>
        /// Disposes the client at most once, because repeated calls see _isDisposed already set.
        /// The client is shared with any TcpConnection returned by AcceptWebSocket, so disposing
        /// the request also disposes that connection's client.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed && disposing) _client.Dispose();

                _isDisposed = true;
            }
        }

        #endregion
    }
}
