#region Using Directives
// Standard
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

// Internals
using Internals.Disposal;
using Internals.Synchronization;
using Internals.Synchronization.Properties;
#endregion

namespace Internals.Streams
{
	/// <summary>
	/// Provides an <see cref="Stream"/> implementation which is blocking (i.e. <see cref="Stream.Read"/> will be blocking until data is available).
	/// </summary>
	internal class BlockingStream : Stream
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const int ZeroLength = 0;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly AutoResetProperty<bool> _readCompleted = new AutoResetProperty<bool>(false);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _bufferLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly MemoryStream _buffer = new MemoryStream();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly BlockingCollection<byte[]> _collection;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _collectionAddLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _collectionTakeLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly CancellationToken _cancellationToken;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _bytesLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private byte[] _bytes;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _offset;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _isDisposedLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isDisposed;

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="BlockingStream"/> class.
		/// </summary>
		/// <param name="collection">The <see cref="BlockingCollection{T}"/> to store data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="collection"/> is <see langword="null"/>.</exception>
		public BlockingStream(BlockingCollection<byte[]> collection)
		{
			_collection = collection ?? throw new ArgumentNullException(nameof(collection));
			_cancellationToken = _cancellationTokenSource.Token;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="BlockingStream"/> class.
		/// </summary>
		public BlockingStream() : this(new BlockingCollection<byte[]>())
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Hands back everything written since the last flush and empties the buffer under the same
		/// lock, so a concurrent Write lands either wholly in this block or wholly in the next one.
		/// </summary>
		private byte[] ResetBuffer()
		{
			lock (_bufferLock)
			{
				var bytes = _buffer.ToArray();
				_buffer.SetLength(0);
				return bytes;
			}
		}

		/// <inheritdoc />
		public override void Flush()
		{
			// Each Flush queues exactly one block, even an empty one. That block becomes one
			// message for a reader that reads to the end.
			var bytes = ResetBuffer();

			lock (_collectionAddLock)
			{
				// After Dispose has cancelled the token, further flushes are dropped instead of
				// adding to a disposed collection.
				if (!_cancellationTokenSource.IsCancellationRequested)
				{
					try
					{
						_collection.Add(bytes, _cancellationToken);
					}

					// Ignore stream close; Not an error.
					catch (OperationCanceledException ex) when (ex.CancellationToken == _cancellationToken) { }
				}
			}
		}

		/// <inheritdoc />
		public override int Read(byte[] buffer, int offset, int count)
		{
			// The flag set when a block is fully consumed makes the following Read report zero
			// bytes. A StreamReader treats that as end of stream, so ReadToEnd returns the text of
			// one flushed block.
			if (_readCompleted)
			{
				return ZeroLength;
			}

			lock (_bytesLock)
			{
				if (_bytes is null)
				{
					// Only one reader at a time may wait in Take. _bytes and _offset describe a
					// single block being handed out across several Read calls.
					lock (_collectionTakeLock)
					{
						if (_cancellationTokenSource.IsCancellationRequested)
						{
							return ZeroLength;
						}

						try
						{
							_bytes = _collection.Take(_cancellationToken);
						}

						// Manual stream close; Not an error.
						catch (OperationCanceledException ex) when (ex.CancellationToken == _cancellationToken)
						{
							return ZeroLength;
						}
					}
				}

				// Example: a 10-byte block read with count 4 returns 4, 4, then 2. The last call
				// finds 2 remaining equal to 2 copied, so it clears the block and raises the
				// completion flag. An empty block returns 0 at once.
				var minLength = _bytes.Length - _offset;
				var targetLength = Math.Min(minLength, count);
				Array.Copy(_bytes, _offset, buffer, offset, targetLength);

				if (minLength == targetLength)
				{
					_bytes = null;
					_offset = 0;
					_readCompleted.SetValue(true);
				}
				else
				{
					_offset += targetLength;
				}

				return targetLength;
			}
		}

		/// <inheritdoc />
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Write(byte[] buffer, int offset, int count)
		{
			lock (_bufferLock)
			{
				_buffer.Write(buffer, offset, count);
			}
		}

		#endregion

		#region Properties

		/// <inheritdoc />
		public override bool CanRead => true;

		/// <inheritdoc />
		public override bool CanSeek => false;

		/// <inheritdoc />
		public override bool CanWrite => true;

		/// <inheritdoc />
		public override long Length => throw new NotSupportedException();

		/// <inheritdoc />
		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Releases the resources used by this <see cref="Stream"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			lock (_isDisposedLock)
			{
				if (!_isDisposed)
				{
					if (disposing)
					{
						lock (_bufferLock)
						{
							_buffer.Dispose();
						}

						// Cancel before taking the collection locks. A reader blocked in Take or a
						// writer blocked in Add holds one of those locks, and only the
						// cancellation wakes it so that the lock is released.
						_cancellationTokenSource.Cancel();
						// Both locks are held so that no Add or Take is running when the
						// collection is disposed.
						lock (_collectionAddLock)
						lock (_collectionTakeLock)
						{
							_collection.Dispose();
						}

						_cancellationTokenSource.Dispose();
					}

					// This runs even on the finalizer path, so a partly read block is never kept
					// past disposal.
					lock (_bytesLock)
					{
						_bytes = null;
					}

					_isDisposed = true;
					base.Dispose(disposing);
				}
			}
		}

		#endregion
	}
}
