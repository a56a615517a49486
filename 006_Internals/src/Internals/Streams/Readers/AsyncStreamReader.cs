#region Using Directives
// Standard
using System;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Diagnostics;

// Internals
using Internals.Disposal;
using Internals.Synchronization;
using Internals.Synchronization.Tasks.Extensions;
#endregion

namespace Internals.Streams.Readers
{
	/// <summary>
	/// Provides an <see cref="StreamReader"/> implementation with an increased complexity.
	/// Allows to automatically suspend the reading operation when a message was transmitted.
	/// </summary>
	internal abstract class AsyncStreamReader : StreamReader
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly CriticalSection _criticalSection = new CriticalSection();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TaskScheduler _scheduler;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _streamReaderLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _isDisposedLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Task<string> _readToEndTask;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Task _readToEndCompletedTask;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _disposeStarted;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isDisposed;

		#endregion

		#region Events

		/// <summary>
		/// Receives notification when the read operation has completed.
		/// Returns <see langword="true"/> if reading should continue; <see langword="false"/> otherwise.
		/// </summary>
		protected abstract bool ReadCompleted(string message);

		#endregion

		#region Properties

		/// <summary>
		/// Gets a boolean value indicating whether some message reading operation is in progress.
		/// </summary>
		public bool IsStarted => (_readToEndTask != null && !_readToEndTask.IsCompleted) || (_readToEndCompletedTask != null && !_readToEndCompletedTask.IsCompleted);

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="scheduler">The <see cref="TaskScheduler"/> to use.</param>
		/// <param name="start">Indicates whether the read operation should be automatically started or not.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> or <paramref name="scheduler"/> is <see langword="null"/>.</exception>
		protected AsyncStreamReader(Stream stream, Encoding encoding, TaskScheduler scheduler, bool start) : base(stream, encoding)
		{
			_scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
			if (start)
			{
				ReadToEndAndContinue();
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="scheduler">The <see cref="TaskScheduler"/> to use.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> or <paramref name="scheduler"/> is <see langword="null"/>.</exception>
		protected AsyncStreamReader(Stream stream, Encoding encoding, TaskScheduler scheduler) : this(stream, encoding, scheduler, false)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <param name="start">Indicates whether the read operation should be automatically started or not.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		protected AsyncStreamReader(Stream stream, Encoding encoding, bool start) : this(stream, encoding, TaskScheduler.Default, start)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsyncStreamReader"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to read.</param>
		/// <param name="encoding">The encoding to use.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> or <paramref name="encoding"/> is <see langword="null"/>.</exception>
		protected AsyncStreamReader(Stream stream, Encoding encoding) : this(stream, encoding, TaskScheduler.Default, false)
		{
		}

		#endregion

		#region Methods

		private void ReadToEndAndContinue()
		{
			// Over a BlockingStream, ReadToEndAsync finishes when one flushed block is consumed.
			// Each completion is therefore one message, and the continuation re-arms the next
			// read.
			_readToEndTask = ReadToEndAsync();
			// The continuation runs on the given scheduler whether the read succeeded or failed. A
			// failed read throws from Result and goes to HandleException.
			_readToEndCompletedTask = _readToEndTask.ContinueWith(ReadToEndCompleted, _scheduler);
		}

		private void ReadToEndCompleted(Task<string> readToEndTask)
		{
			try
			{
				using (new CriticalSection.ScopedLock(_criticalSection))
				{
					// After disposal has begun, the result is dropped and no new read is started.
					if (!_disposeStarted)
					{
						if (readToEndTask is null)
						{
							throw new ArgumentNullException(nameof(readToEndTask));
						}

						// Result does not block here, because this runs as a continuation of the
						// completed task.
						var readContinue = ReadCompleted(readToEndTask.Result);
						if (readContinue)
						{
							ReadToEndAndContinue();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Unless a derived class handles it, the exception is rethrown and faults the
				// continuation task. Dispose then rethrows it when waiting on that task.
				if (!HandleException(ex))
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Handles exceptions that are thrown by this instance.
		/// </summary>
		/// <param name="exception">Exception to handle.</param>
		/// <returns>Value indicating whether the exception was handled or not.</returns>
		protected virtual bool HandleException(Exception exception) => false;

		/// <summary>
		/// Starts the read operation.
		/// </summary>
		/// <exception cref="InvalidOperationException">Some <see cref="AsyncStreamReader"/> method is being called while reading is in progress.</exception>
		public void Start()
		{
			lock (_streamReaderLock)
			{
				// Start is allowed only when no read and no continuation is pending. Two chains
				// would otherwise run ReadCompleted concurrently over the same reader.
				if (IsStarted)
				{
					throw new InvalidOperationException($"Cannot start reading when another read operation is in progress.");
				}

				ReadToEndAndContinue();
			}
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Releases the resources used by this <see cref="AsyncStreamReader"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			lock (_isDisposedLock)
			{
				if (!_isDisposed)
				{
					// Set before waiting, so a continuation that has not yet entered the critical
					// section neither processes its result nor starts another read.
					_disposeStarted = true;

					_criticalSection.WaitForUnlock();

					// The reader is closed before waiting on the pending read, so a read still in
					// progress can complete instead of waiting indefinitely.
					base.Dispose(disposing);

					if (disposing)
					{
						if (_readToEndTask != null)
						{
							// The pending read is expected to fail once the underlying reader is
							// closed. That failure is ignored.
							try
							{
								_readToEndTask.WaitForCompletion();
							}
							catch (AggregateException)
							{
								// StreamReader has been disposed
							}
						}

						if (_readToEndCompletedTask != null)
						{
							_readToEndCompletedTask.WaitForCompletion();
						}

						_criticalSection.Dispose();
					}

					_isDisposed = true;
				}
			}
		}

		#endregion
	}
}
