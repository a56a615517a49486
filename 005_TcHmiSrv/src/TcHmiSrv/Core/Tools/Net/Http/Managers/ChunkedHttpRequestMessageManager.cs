using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TcHmiSrv.Core.Tools.Net.Http.Handlers;

namespace TcHmiSrv.Core.Tools.Net.Http.Managers
{
	internal static class ChunkedHttpRequestMessageManager
	{
		/// <summary>
		/// Used when the chunk-size line is decoded and CRLF is encoded.
		/// </summary>
		public static readonly System.Text.Encoding DefaultEncoding = HttpProtocol.DefaultEncoding;

		public static readonly byte[] CarriageReturnLineFeedBytes = DefaultEncoding.GetBytes("\r\n");

		public static readonly int CarriageReturnLineFeedLength = CarriageReturnLineFeedBytes.Length;
	}

	/// <summary>Defines the parent class that manages HTTP requests, which should be handled in a chunked manner.</summary>
	/// <typeparam name="THandler">The type of the handler.</typeparam>
	public abstract class ChunkedHttpRequestMessageManager<THandler> : IReadOnlyDictionary<Context, THandler>, IDisposable
		where THandler : IChunkedHttpRequestMessageHandler
	{
		#region Private Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly IDictionary<Context, THandler> _chunkedHandlers
			= new Dictionary<Context, THandler>(ContextEqualityComparer.Default);

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly ReaderWriterLockSlim _chunkedHandlersLock = new ReaderWriterLockSlim();

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly object _isDisposedLock = new object();

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool _isDisposed;

		#endregion

		#region Protected Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ChunkedHttpRequestMessageManager{THandler}" /> class.
		/// </summary>
		protected ChunkedHttpRequestMessageManager()
		{
		}

		#endregion

		#region Protected Methods

		/// <summary>When overridden in a derived class, creates a new <typeparamref name="THandler"/> instance.</summary>
		/// <param name="context">A reference to an <see cref="Context" /> object.</param>
		/// <param name="httpRequest">A messages to handle.</param>
		/// <returns>A <typeparamref name="THandler"/> instance.</returns>
		protected abstract THandler CreateHandler(Context context, HttpRequestMessage httpRequest);

		/// <summary>When overridden in a derived class, creates an <see cref="HttpResponseMessage" /> based on a given <typeparamref name="THandler"/>.</summary>
		/// <param name="handler">The message handler.</param>
		/// <returns>An <see cref="HttpResponseMessage" /> instance.</returns>
		protected abstract HttpResponseMessage CreateResponse(THandler handler);

		#endregion

		#region Events

		/// <summary>
		///		Occurs when the whole message of a chunked sequence has been written.
		/// </summary>
		public event EventHandler<DataWrittenEventArgs<THandler>> MessageWritten;

		/// <summary>
		///		Occurs when a chunk of the whole sequence has been written.
		/// </summary>
		public event EventHandler<DataWrittenEventArgs<THandler>> ChunkWritten;

		#endregion

		#region Private Methods

		/// <summary>
		/// Tries to read a single chunk from the body of an HTTP request.
		/// </summary>
		/// <param name="body">The body from which to read the chunk size and data.</param>
		/// <param name="offset">An out parameter for retrieving the offset of the chunked data.</param>
		/// <param name="count">An out parameter for retrieving the count of the chunked data.</param>
		/// <returns><c>true</c> if <paramref name="body" /> is exactly one complete chunk; otherwise, <c>false</c>.</returns>
		/// <exception cref="System.ArgumentNullException">if <paramref name="body" /> is a null reference.</exception>
		private static bool TryGetChunkedData(byte[] body, out int offset, out int count)
		{
			ArgumentNullExceptionExtensions.ThrowIfNull(body, nameof(body));

			// Searches for the first CR, which ends the hexadecimal size line. An index of zero
			// means there is no size, so that body is not treated as a chunk.
			var index = Array.IndexOf(body, ChunkedHttpRequestMessageManager.CarriageReturnLineFeedBytes[0]);

			if (index > 0)
			{
				var nextIndex = index + 1;

				var bodyLength = body.Length;

				if (nextIndex < bodyLength && body[nextIndex] == ChunkedHttpRequestMessageManager.CarriageReturnLineFeedBytes[1])
				{
					offset = nextIndex + 1;

					// The size is parsed as hex, so "1A" means 26 bytes of data.
					if (int.TryParse(ChunkedHttpRequestMessageManager.DefaultEncoding.GetString(body, 0, index), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out count))
					{
						// A body of exactly one chunk is "size CRLF data CRLF". For
						// "5\r\nhello\r\n", offset is 3 and count is 5, so the end is 3 + 5 + 2 =
						// 10, which equals the length.
						var bodyEndIndex = offset + count + ChunkedHttpRequestMessageManager.CarriageReturnLineFeedLength;

						return bodyEndIndex == bodyLength
							&& body[bodyEndIndex - 2] == ChunkedHttpRequestMessageManager.CarriageReturnLineFeedBytes[0]
							&& body[bodyEndIndex - 1] == ChunkedHttpRequestMessageManager.CarriageReturnLineFeedBytes[1];
					}
					else
					{
						return false;
					}
				}
			}

			// The out values are zeroed on every false path except a failed hex parse, where
			// TryParse has already set count to zero.
			offset = count = 0;

			return false;
		}

		/// <summary>
		/// Retrieves a chunked message handler from the cache for a given context.
		/// </summary>
		/// <param name="context">A context object.</param>
		/// <param name="httpRequest">An HTTP request message.</param>
		/// <returns>A message handler.</returns>
		private THandler RetrieveChunkedHandler(Context context, HttpRequestMessage httpRequest)
		{
			_chunkedHandlersLock.EnterReadLock();

			try
			{
				// The fast path returns an existing handler under a shared read lock.
				if (TryGetValue(context, out var handler))
				{
					return handler;
				}
			}
			finally
			{
				_chunkedHandlersLock.ExitReadLock();
			}

			var headers = httpRequest.Headers;

			if (headers != null)
			{
				// The XOR holds only when exactly one applies: either "Transfer-Encoding: chunked"
				// or "Content-Length". When both or neither are present, an ArgumentException is
				// thrown.
				if (string.Equals(
							headers.TryGetValue("Transfer-Encoding", out string value) ? value : null,
							"chunked",
							StringComparison.OrdinalIgnoreCase)
							^ headers.ContainsKey("Content-Length"))
				{
					// An upgradeable lock is taken so the lookup is repeated and the handler
					// created at most once per connection when requests race.
					_chunkedHandlersLock.EnterUpgradeableReadLock();

					try
					{
						if (TryGetValue(context, out var handler))
						{
							return handler;
						}

						handler = CreateHandler(context, httpRequest);

						// A null handler is returned without being cached, so the next chunk asks
						// CreateHandler again.
						if (handler != null)
						{
							_chunkedHandlersLock.EnterWriteLock();

							try
							{
								_chunkedHandlers.Add(context, handler);
							}
							finally
							{
								_chunkedHandlersLock.ExitWriteLock();
							}
						}

						return handler;
					}
					finally
					{
						_chunkedHandlersLock.ExitUpgradeableReadLock();
					}
				}
			}

			throw new ArgumentException("Either \"Content-Length\" must be specified or \"Transfer-Encoding\": \"chunked\" must be set if chunked transfer encoding is used.", nameof(httpRequest));
		}

		/// <summary>
		/// Handles all necessary closing procedures and raises the <see cref="MessageWritten"/> event.
		/// </summary>
		/// <param name="handler">A message handler.</param>
		/// <param name="number">The number of bytes written so far.</param>
		private void CompleteMessage(THandler handler, int number)
		{
			try
			{
				// The handler is disposed even if an event subscriber throws.
				MessageWritten?.Invoke(this, new DataWrittenEventArgs<THandler>(handler, number));
			}
			finally
			{
				if (handler is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Writes the body of an HTTP request message to a message handler for further processing, and returns an <see cref="HttpResponseMessage"/>.
		/// </summary>
		/// <param name="context">A reference to an <see cref="Context" /> object.</param>
		/// <param name="httpRequest">An HTTP request message.</param>
		/// <returns>An HTTP response message, or <c>null</c> if a chunk has been written and the message is not yet complete.</returns>
		public HttpResponseMessage Write(Context context, HttpRequestMessage httpRequest)
		{
			ArgumentNullExceptionExtensions.ThrowIfNull(httpRequest, nameof(httpRequest));

			var body = httpRequest.RetrieveBody();

			// A body is treated as chunked only when it is exactly one well-formed chunk. Any
			// other body goes to the unchunked path as a whole.
			if (TryGetChunkedData(body, out var offset, out var count))
			{
				// Delivery of chunked message
				var chunkedHandler = RetrieveChunkedHandler(context, httpRequest);

				if (chunkedHandler == null)
				{
					return CreateResponse(chunkedHandler);
				}

				// A non-zero chunk is passed on and returns null, meaning no response yet.
				if (count > 0)
				{
					chunkedHandler.Write(body, offset, count);

					ChunkWritten?.Invoke(this, new DataWrittenEventArgs<THandler>(chunkedHandler, count));

					return null;
				}
				else // End of chunked message
				{
					try
					{
						_chunkedHandlersLock.EnterWriteLock();

						try
						{
							// A missing entry throws here, and the finally block below still
							// completes the handler.
							if (!_chunkedHandlers.Remove(context))
							{
								throw new KeyNotFoundException("The given context was not present in the dictionary of chunked handlers.");
							}
						}
						finally
						{
							_chunkedHandlersLock.ExitWriteLock();
						}

						return CreateResponse(chunkedHandler);
					}
					finally
					{
						CompleteMessage(chunkedHandler, count);
					}
				}
			}
			else
			{
				// Delivery of unchunked message
				var handler = CreateHandler(context, httpRequest);

				if (handler == null)
				{
					return CreateResponse(handler);
				}

				// The whole body is one write. MessageWritten reports its full length, where the
				// chunked path reports zero.
				var number = body.Length;

				handler.Write(body, 0, number);

				try
				{
					return CreateResponse(handler);
				}
				finally
				{
					// Runs after CreateResponse, so the response can still read the handler before
					// it is disposed.
					CompleteMessage(handler, number);
				}
			}
		}

		#endregion

		#region Explicit Public Properties

		/// <summary>Gets the keys in this instance.</summary>
		public IEnumerable<Context> Keys => _chunkedHandlers.Keys;

		/// <summary>Gets the values in this instance.</summary>
		public IEnumerable<THandler> Values
		{
			get
			{
				_chunkedHandlersLock.EnterReadLock();

				try
				{
					// This returns the live value collection. The read lock covers only fetching
					// it, not enumerating it later.
					return _chunkedHandlers.Values;
				}
				finally
				{
					_chunkedHandlersLock.ExitReadLock();
				}
			}
		}

		/// <summary>Gets the number of items in this instance.</summary>
		public int Count => _chunkedHandlers.Count;

		#endregion

		#region Public Indexers

		/// <summary>Gets the value associated with the specified <paramref name="key"/>.</summary>
		/// <param name="key">The key to locate in this instance.</param>
		/// <returns>The handler that is associated with the specified <paramref name="key"/>.</returns>
		public THandler this[Context key] => _chunkedHandlers[key];

		#endregion

		#region Public Methods

		/// <summary>Determines whether this instance contains the specified <paramref name="key"/>.</summary>
		/// <param name="key">The context to locate in this instance.</param>
		/// <returns><c>True</c> if the instance contains an element with the specified <paramref name="key"/>; otherwise, <c>false</c>.</returns>
		public bool ContainsKey(Context key) => _chunkedHandlers.ContainsKey(key);

		/// <summary>Tries to get the value associated with the specified key.</summary>
		/// <param name="key">The context to locate in this instance.</param>
		/// <param name="value">When this method returns, the value associated with the specified <paramref name="key"/>, if the key is found; otherwise, the default value for the type of <paramref name="value"/>. This parameter is passed uninitialized.</param>
		/// <returns><c>True</c> if this instance contains an element with the specified key; otherwise, <c>false</c>.</returns>
		public bool TryGetValue(Context key, out THandler value) => _chunkedHandlers.TryGetValue(key, out value);

		/// <summary>Retrieves all chunked handlers.</summary>
		/// <returns>The enumerator for this collection.</returns>
		public IEnumerator<KeyValuePair<Context, THandler>> GetEnumerator() => _chunkedHandlers.GetEnumerator();

		#endregion

		#region Explicit Interface Methods

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion

		#region Protected Methods

		/// <summary>Releases unmanaged and - optionally - managed resources.</summary>
		/// <param name="disposing"><c>True</c> to release both managed and unmanaged resources; <c>False</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			lock (_isDisposedLock)
			{
				if (!_isDisposed)
				{
					// Disposes every cached handler before the lock itself is disposed. Calls made
					// after that will throw ObjectDisposedException from the lock.
					_chunkedHandlersLock.EnterReadLock();

					try
					{
						foreach (var chunkedHandler in _chunkedHandlers.Values)
						{
							if (chunkedHandler is IDisposable disposable)
							{
								disposable.Dispose();
							}
						}
					}
					finally
					{
						_chunkedHandlersLock.ExitReadLock();
					}

					_chunkedHandlersLock.Dispose();

					_isDisposed = true;
				}
			}
		}

		#endregion

		#region Public Dispose

		/// <summary>Releases all resources used by this instance.</summary>
		public void Dispose() => Dispose(true);

		#endregion

		#region /// class ContextEqualityComparer ///
		private sealed class ContextEqualityComparer : EqualityComparer<Context>
		{
			#region Private Constructors

			private ContextEqualityComparer()
			{
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Contexts are equal when their sessions have the same SocketId, so each client
			/// connection owns one handler. All contexts without a session compare equal to each
			/// other.
			/// </summary>
			public override bool Equals(Context x, Context y)
			{
				if (x == null)
				{
					return y == null;
				}
				else if (y == null)
				{
					return false;
				}

				var sessionX = x.Session;

				var sessionY = y.Session;

				if (sessionX == null)
				{
					return sessionY == null;
				}
				else if (sessionY == null)
				{
					return false;
				}

				return sessionX.SocketId == sessionY.SocketId;
			}

			/// <summary>
			/// Matches Equals: every context without a session hashes to 0.
			/// </summary>
			public override int GetHashCode(Context obj)
			{
				if (obj == null)
				{
					return 0;
				}

				var session = obj.Session;

				if (session == null)
				{
					return 0;
				}

				return session.SocketId.GetHashCode();
			}

			#endregion

			#region Public Static Properties

			public static new EqualityComparer<Context> Default { get; } = new ContextEqualityComparer();

			#endregion
		}
		#endregion
	}
}
