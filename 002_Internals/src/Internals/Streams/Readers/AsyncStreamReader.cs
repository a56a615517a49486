/*
 * A StreamReader that reads its stream to the end over and over in the background. ReadToEndAsync
 * produces the text, and a continuation on the chosen scheduler passes it to ReadCompleted. If
 * ReadCompleted returns true, a new round starts. The critical section keeps Dispose from closing
 * the reader while a continuation is handling text. Dispose sets _disposeStarted, waits for that
 * section, disposes the base reader, and then waits for the pending read and continuation.
 */
using Internals.Synchronization;
using Internals.Synchronization.Tasks.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Internals.Streams.Readers {
    internal abstract class AsyncStreamReader : StreamReader {

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly TaskScheduler _scheduler;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly CriticalSection _criticalSection = new CriticalSection();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly object _streamReaderLock = new object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly object _isDisposedLock = new object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Task< String > _readToEndTask;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Task _readToEndCompletedTask;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Boolean _disposeStarted;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Boolean _isDisposed;

        /// <summary>
        /// True while either the current read or its continuation is still pending; each round
        /// replaces both tasks.
        /// </summary>
        public Boolean IsStarted {
            get {
                return (_readToEndTask != null && !_readToEndTask.IsCompleted) || (_readToEndCompletedTask != null && !_readToEndCompletedTask.IsCompleted);
            }
        }

        protected AsyncStreamReader(Stream stream, Encoding encoding, TaskScheduler scheduler, Boolean start) : base( stream, encoding ) {
            _scheduler = scheduler ?? throw new ArgumentNullException( nameof(scheduler) );

            // With start true, reading begins before any derived constructor body has run.
            if ( start ) {
                ReadToEndAndContinue();
            }
        }

        protected AsyncStreamReader(Stream stream, Encoding encoding, TaskScheduler scheduler) : this( stream, encoding, scheduler, false ) { }

        protected AsyncStreamReader(Stream stream, Encoding encoding, Boolean start) : this( stream, encoding, TaskScheduler.Default, start ) { }

        protected AsyncStreamReader(Stream stream, Encoding encoding) : this( stream, encoding, TaskScheduler.Default, false ) { }

        /// <summary>
        /// ContinueWith with no options also runs after a faulted or cancelled read. The Result
        /// access in the continuation then throws, and HandleException sees the error.
        /// </summary>
        private void ReadToEndAndContinue() {
            _readToEndTask = this.ReadToEndAsync();
            _readToEndCompletedTask = _readToEndTask.ContinueWith( ReadToEndCompleted, _scheduler );
        }

        private void ReadToEndCompleted(Task< String > readToEndTask) {
            try {
                using ( new CriticalSection.ScopedLock( _criticalSection ) ) {
                    // Checked inside the critical section so that, once Dispose has waited on it,
                    // no new round starts.
                    if ( !_disposeStarted ) {
                        if ( readToEndTask == null ) {
                            throw new ArgumentNullException( nameof(readToEndTask) );
                        }

                        if ( ReadCompleted( readToEndTask.Result ) ) {
                            ReadToEndAndContinue();
                        }
                    }
                }
            } catch ( Exception exception ) {
                // An unhandled exception is rethrown and faults the continuation task, which ends
                // the loop.
                if ( !HandleException( exception ) ) {
                    throw;
                }
            }
        }

        protected virtual Boolean HandleException(Exception exception) {
            return false;
        }

        protected abstract Boolean ReadCompleted(String message);

        /// <summary>
        /// The lock serializes concurrent Start calls; starting while a round is pending throws.
        /// </summary>
        public void Start() {
            lock ( _streamReaderLock ) {
                if ( IsStarted ) {
                    throw new InvalidOperationException( "Cannot start reading when another read operation is in progress." );
                }

                ReadToEndAndContinue();
            }
        }

        protected override void Dispose(Boolean disposing) {
            lock ( _isDisposedLock ) {
                if ( !_isDisposed ) {
                    _disposeStarted = true;
                    // Closing the base reader waits until no continuation is inside ReadCompleted.
                    _criticalSection.WaitForUnlock();
                    base.Dispose( disposing );
                    if ( disposing ) {
                        if ( _readToEndTask != null ) {
                            // Failures of the pending read after the stream is closed, surfaced as
                            // AggregateException, are ignored.
                            try {
                                _readToEndTask.WaitForCompletion();
                            } catch ( AggregateException ) { }
                        }

                        _readToEndCompletedTask?.WaitForCompletion();
                        _criticalSection.Dispose();
                    }

                    _isDisposed = true;
                }
            }
        }

    }
}
