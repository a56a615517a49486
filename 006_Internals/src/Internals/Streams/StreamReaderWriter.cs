#region Using Directives
// Standard
using System;
using System.IO;
using System.Diagnostics;

// Internals
using Internals.Streams.Wrappers;
using Internals.Disposal;
#endregion

namespace Internals.Streams
{
	/// <summary>
	/// Provides a container to store instances of <see cref="TextReader"/> and <see cref="TextWriter"/>.
	/// </summary>
	/// <typeparam name="TStreamReader">The <see cref="TextReader"/> type.</typeparam>
	/// <typeparam name="TStreamWriter">The <see cref="TextWriter"/> type.</typeparam>
	internal class StreamReaderWriter<TStreamReader, TStreamWriter> :
		IStreamReaderWriter<TStreamReader, TStreamWriter>, IDisposable
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _isDisposedLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isDisposed;

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="StreamReaderWriter{TStreamReader, TStreamWriter}"/> class.
		/// </summary>
		/// <param name="streamWrapper">The <see cref="IStreamWrapper{TStreamReader, TStreamWriter}"/> instance to use.</param>
		/// <exception cref="ArgumentNullException"><paramref name="streamWrapper"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The underlying types don't match the try return type.</exception>
		public StreamReaderWriter(IStreamWrapper<TStreamReader, TStreamWriter> streamWrapper)
		{
			if (streamWrapper is null)
			{
				throw new ArgumentNullException(nameof(streamWrapper));
			}

			var type = streamWrapper.GetType();

			// A null reader or writer from the wrapper is reported as a contract error naming the
			// wrapper type, rather than surfacing later as a null dereference.
			StreamReader = ThrowIfNull(type, streamWrapper.CreateReader());
			StreamWriter = ThrowIfNull(type, streamWrapper.CreateWriter());
		}

		private static T ThrowIfNull<T>(Type type, T created)
		{
			if (type is null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// Uses == rather than "is null" so the check also compiles for unconstrained T. For
			// value types it never throws.
			if (created == null)
			{
				throw new InvalidOperationException($"Instance of type '{type}' must return an instance of type '{typeof(T)}' that cannot be null.");
			}
			
			return created;
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Releases the resources used by this <see cref="StreamReaderWriter{TStreamReader, TStreamWriter}"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			lock (_isDisposedLock)
			{
				if (!_isDisposed)
				{
					// The writer is disposed before the reader. When both sit on the same stream,
					// the writer's pending text is flushed before the reader closes that stream.
					if (disposing)
					{
						(StreamWriter as IDisposable)?.Dispose();
						(StreamReader as IDisposable)?.Dispose();
					}

					_isDisposed = true;
				}
			}
		}

		/// <summary>
		/// Releases the resources used by this <see cref="StreamReaderWriter{TStreamReader, TStreamWriter}"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#region Properties

		/// <inheritdoc cref="IStreamReaderWriter{TStreamReader, TStreamWriter}.StreamReader" />
		public TStreamReader StreamReader { get; }

		/// <inheritdoc cref="IStreamReaderWriter{TStreamReader, TStreamWriter}.StreamWriter" />
		public TStreamWriter StreamWriter { get; }

		#endregion
	}
}
