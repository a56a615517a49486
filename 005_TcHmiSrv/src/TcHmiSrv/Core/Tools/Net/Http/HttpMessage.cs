using System;
using System.Diagnostics;

namespace TcHmiSrv.Core.Tools.Net.Http
{
    /// <summary>
    ///     Represents a HTTP message.
    /// </summary>
    /// <typeparam name="T">.NET type of remoting message, that is, HTTP request or response data object.</typeparam>
    public class HttpMessage<T>
        where T : class
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly byte[] _body;

        /// <summary>
        ///     Initializes a new instance of the <see cref="HttpMessage{T}" /> class.
        /// </summary>
        /// <param name="headers">A data object holding headers of a HTTP request or response.</param>
        /// <param name="body">
        ///     An array of bytes containing the HTTP request or response message body. The body may be
        ///     <see langword="null" /> to indicate that there are no bytes available to be read by the current instance.
        /// </param>
        /// <param name="next">
        ///     An arbitrary heterogenous value specifying the additional data required for HTTP client
        ///     handlers using Comet (server push) mode.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="headers" /> is <see langword="null" />.</exception>
        protected HttpMessage(T headers, byte[] body, Value next)
        {
            Headers = headers ?? throw new ArgumentNullException(nameof(headers));
            // A null body is kept as null so that HasBody can tell a missing body apart from an
            // empty array.
            _body = body;
            Next = next;
        }

        /// <summary>
        ///     Gets the HTTP headers.
        /// </summary>
        /// <value>The HTTP headers.</value>
        public T Headers { get; }

        /// <summary>
        ///     Gets a value indicating whether the current instance has available data in the body.
        /// </summary>
        /// <value><see langword="true" /> if the current instance has available data in its body; otherwise <see langword="false" />.</value>
        public bool HasBody => _body != null;

        /// <summary>
        ///     Gets a read-only slice of the message body.
        /// </summary>
        /// <value>A read-only slice of the message body.</value>
        public ReadOnlySpan<byte> Body => _body;

        /// <summary>
        ///     Gets an arbitrary heterogenous value specifying the additional data required for HTTP client handlers using Comet
        ///     (server push) mode.
        /// </summary>
        /// <value>An extensible value usable by HTTP client handlers using Comet (server push) mode.</value>
        public Value Next { get; }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes by internal callers affect Body.
        /// </summary>
        internal byte[] RetrieveBody()
        {
            return _body;
        }
    }
}
