#region Using Directives
// Standard
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

// Internals
using Internals.Disposal;
using Internals.Standard.Extensions;
using Internals.Streams.Events;
using Internals.Synchronization;
using Internals.Synchronization.Properties;
using Internals.Synchronization.Tasks.Extensions;
#endregion

namespace Internals.Streams.Readers
{
	/// <summary>
	/// Provides an <see cref="StreamReader"/> implementation with an increased complexity.
	/// Allows to automatically suspend the reading operation when a message was transmitted.
	/// </summary>
	internal abstract class AsyncBackupStreamReader : AsyncStreamReader
	{
		#region Constants

		/// <summary>
		/// A <see cref="MaxLength"/> value for zero length.
		/// </summary>
		public const int NullLenght = 0;

		/// <summary>
		/// A <see cref="MaxLength"/> value for infinite length.
		/// </summary>
		public const int InfiniteLenght = -1;

		#endregion

		#region Events

		/// <summary>
		/// Notifies when a chunk was read.
		/// Handler returns <see langword="false"/> if reading needs to be stopped; <see langword="true"/> otherwise.
		/// </summary>
		protected abstract bool WriteChunk(string chunk);

		#endregion

		#region Properties

		/// <summary>
		/// Maximum length allowed.
		/// Messages are not split if value is -1.
		/// </summary>
		protected int MaxLength { get; }

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncBackupStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="maxLength">Set to -1 for an infinite length, otherwise, this value is used as the maximum length of a chunk.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is zero or smaller than -1.</exception>
		/// <remarks>Reading is not started here, because the derived constructors still set their
		/// fields: the owner calls <see cref="AsyncStreamReader.Start"/> once the reader is constructed.</remarks>
		protected AsyncBackupStreamReader(Stream stream, Encoding encoding, int maxLength)
			: base(stream, encoding, false)
		{
			// Accepted values are -1, meaning no splitting, or any positive number. Zero and
			// values below -1 are rejected.
			if (maxLength == NullLenght || (maxLength < NullLenght && maxLength != InfiniteLenght))
			{
				throw new ArgumentOutOfRangeException(nameof(maxLength), maxLength, "The maximum length must be greater than zero or equal to -1.");
			}

			MaxLength = maxLength;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncBackupStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		protected AsyncBackupStreamReader(Stream stream, Encoding encoding) : this(stream, encoding, InfiniteLenght)
		{
		}

		#endregion

		#region Methods

		/// <inheritdoc />
		protected sealed override bool ReadCompleted(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				// Example: with MaxLength 4, "abcdefghij" is written as "abcd", "efgh", "ij". With
				// -1 the whole message is written as one chunk.
				var memoryBlocks = MaxLength > NullLenght ? message.Split(MaxLength) : new[] { message };
				foreach (var memoryBlock in memoryBlocks)
				{
					// Empty pieces are skipped. When WriteChunk returns false, the remaining
					// pieces of this message are dropped.
					if (!string.IsNullOrEmpty(memoryBlock) && !WriteChunk(memoryBlock))
					{
						break;
					}
				}
			}

			// Always asks for the next message, even when chunks were dropped. Stopping relies on
			// disposal setting the flags checked by the base class.
			return true;
		}

		#endregion
	}

	/// <summary>
	/// Provides an <see cref="AsyncBackupStreamReader"/> implementation with an increased complexity.
	/// Allows to automatically suspend the reading operation when a message was transmitted.
	/// Stores the read message into a backup <see cref="Stream"/>.
	/// </summary>
	/// <typeparam name="T">The type of the backups list.</typeparam>
	internal abstract class AsyncBackupStreamReader<T> : AsyncBackupStreamReader
	{
		#region Constants

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const int CollectionEmpty = 0;

		#endregion

		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int _maxBackups;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ICollection<T> _names;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly CriticalSection _criticalSection = new CriticalSection();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _isDisposedLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private StreamWriter _streamWriter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _disposeStarted;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isDisposed;

		#endregion

		#region Methods

		/// <summary>
		/// Creates a <see cref="StreamWriter"/> object to write the message to.
		/// </summary>
		/// <returns>The <see cref="StreamWriter"/> object.</returns>
		protected abstract StreamWriter CreateStreamWriter();

		/// <summary>
		/// Retrieves the stream name behind the given stream writer.
		/// </summary>
		/// <param name="streamWriter">The <see cref="StreamWriter"/> object to read the name from.</param>
		/// <returns>The stream name.</returns>
		protected abstract T RetrieveName(StreamWriter streamWriter);

		/// <summary>
		/// Gets the backup name representing the given instance.
		/// </summary>
		/// <param name="name">The stream name.</param>
		/// <returns>The backup name.</returns>
		protected abstract T RetrieveBackup(T name);

		/// <summary>
		/// Deletes a backup behind the given name.
		/// </summary>
		/// <param name="name">The backup name.</param>
		protected abstract void DeleteBackup(T name);

		/// <summary>
		/// Moves a backup behind the given name.
		/// </summary>
		/// <param name="name">The backup name.</param>
		protected abstract void CreateBackup(T name, T backup);

		/// <inheritdoc />
		protected sealed override bool WriteChunk(string chunk)
		{
			if (!string.IsNullOrEmpty(chunk))
			{
				using (new CriticalSection.ScopedLock(_criticalSection))
				{
					// Once Dispose has begun, nothing more is written and the current writer is
					// not touched, because Dispose owns it now.
					if (_disposeStarted)
					{
						return false;
					}

					// A new writer is needed on the first chunk, or when this chunk would push the
					// stream past MaxLength. With MaxLength -1, the only writer is the first one.
					if ((_streamWriter is null) || ReachedMaxLength(_streamWriter.BaseStream, chunk.Length))
					{
						if (_streamWriter != null)
						{
							// With no backups configured, the old stream is just closed. The next
							// CreateStreamWriter then starts the main stream over.
							if (_maxBackups > NullLenght)
							{
								// _names holds the main name first, then the backups in creation
								// order. While the list is no longer than _maxBackups, each
								// rotation adds one backup name.
								var count = _names.Count;
								if (count > _maxBackups)
								{
									_streamWriter.Dispose();

									// Walks the backups from the oldest to the newest, then the main
									// name. The oldest backup is deleted, and every later name is
									// moved into the slot before it, so the newest backup stays
									// last. The list itself stays the same.
									var firstRename = new FirstResetProperty();
									T previousName = default;
									foreach (var name in _names.Skip(1).Concat(_names.Take(1)))
									{
										if (firstRename)
										{
											DeleteBackup(name);
										}
										else
										{
											CreateBackup(name, previousName);
										}

										previousName = name;
									}
								}
								else
								{
									// The name must be read before the writer is disposed, because
									// it comes from the writer's open stream.
									var name = RetrieveNameAndDispose();
									// The main name is recorded on the first rotation only, so it
									// stays at index 0.
									if (count == CollectionEmpty)
									{
										_names.Add(name);
									}

									// The backup name is computed before adding it, so Count still
									// reflects the names known so far.
									var backup = RetrieveBackup(name);
									_names.Add(backup);
									CreateBackup(name, backup);
								}
							}
							else
							{
								_streamWriter.Dispose();
							}
						}

						_streamWriter = CreateStreamWriter();
						if (_streamWriter is null)
						{
							throw new InvalidOperationException($"Instance of type '{GetType()}' must return an instance of type '{typeof(StreamWriter)}' that cannot be null.");
						}
					}

					_streamWriter.WriteLine(chunk);
				}
			}
			
			// Tells the reader to stop once disposal has started, even if this chunk was written.
			return !_disposeStarted;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of backups.
		/// </summary>
		protected int Count => _names is null ? CollectionEmpty : _names.Count;

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncBackupStreamReader{T}"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="maxBackups">The maximum number of backups to store.</param>
		/// <param name="maxLength">Set to -1 for an infinite length, otherwise, this value is used as the maximum length of a stream.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maxBackups"/> is smaller than zero or <paramref name="maxLength"/> is zero or smaller than -1.</exception>
		protected AsyncBackupStreamReader(Stream stream, Encoding encoding, int maxBackups, int maxLength)
			: base(stream, encoding, maxLength)
		{
			if (maxBackups < NullLenght)
			{
				throw new ArgumentOutOfRangeException(nameof(maxBackups), maxBackups, "Maximum number of backups must not be less than zero.");
			}
			_maxBackups = maxBackups;

			if (_maxBackups > NullLenght)
			{
				// One slot more than _maxBackups, because the list also holds the main stream's
				// name. When _maxBackups is 0 the list stays null, and Count reports 0.
				_names = new List<T>(_maxBackups + 1);
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncBackupStreamReader{T}"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="maxBackups">The maximum number of backups to store.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maxBackups"/> is smaller than zero.</exception>
		protected AsyncBackupStreamReader(Stream stream, Encoding encoding, int maxBackups)
			: this(stream, encoding, maxBackups, InfiniteLenght)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Compares the stream's current length with the chunk's character count. Example:
		/// MaxLength 100, 95 already written, a 10-character chunk gives 105 &gt; 100, so it
		/// rotates first. A chunk longer than MaxLength still goes into a fresh stream whole.
		/// </summary>
		private bool ReachedMaxLength(Stream stream, int length) => MaxLength > NullLenght && (stream == null || stream.Length + length > MaxLength);

		private T RetrieveNameAndDispose()
		{
			try
			{
				return RetrieveName(_streamWriter);
			}
			finally
			{
				_streamWriter.Dispose();
			}
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Releases the resources used by this <see cref="AsyncBackupStreamReader{T}"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			lock (_isDisposedLock)
			{
				if (!_isDisposed)
				{
					// Set before waiting, so a WriteChunk that enters after this point returns
					// without writing.
					_disposeStarted = true;

					if (disposing)
					{
						// Waits for a chunk being written to finish before the writer it uses is
						// disposed.
						_criticalSection.WaitForUnlock();
						_streamWriter?.Dispose();
						base.Dispose(disposing);
						_criticalSection.Dispose();
					}
					else
					{
						base.Dispose(disposing);
					}

					_isDisposed = true;
				}
			}
		}
		#endregion
	}
}
