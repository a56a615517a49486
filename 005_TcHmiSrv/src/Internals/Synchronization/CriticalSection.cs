/*
 * Counts overlapping holders of a section and exposes a wait handle that is signalled only while
 * no holder remains. Callers create a ScopedLock, which increments the count when constructed and
 * decrements it once when disposed. The first holder resets the event and the last one sets it
 * again. Holders don't exclude each other, so any number may be inside at once; the section only
 * lets other threads wait until all of them have left. Disposing the section waits for that
 * unlocked state before releasing the event.
 */
namespace Internals.Synchronization
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    internal sealed class CriticalSection : IDisposable
    {
        #region Nested Types

        /// <summary>
        /// The only way to enter the section, since Enter and Exit are private. Dispose is an
        /// explicit interface member, so release it with a using statement or a cast to
        /// IDisposable.
        /// </summary>
        public sealed class ScopedLock : IDisposable
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly CriticalSection _criticalSection;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();

            #endregion

            #region Constructors

            public ScopedLock(CriticalSection criticalSection)
            {
                _criticalSection = criticalSection ?? throw new ArgumentNullException(nameof(criticalSection));
                // Entering in the constructor means a ScopedLock counts as one holder from
                // creation until it is disposed.
                _criticalSection.Enter();
            }

            #endregion

            #region Methods

            void IDisposable.Dispose()
            {
                lock (_isDisposedLock)
                {
                    // The flag makes repeated disposal leave only once, so one ScopedLock can't
                    // drive the count down twice.
                    if (!_isDisposed)
                    {
                        _criticalSection.Exit();
                        _isDisposed = true;
                    }
                }
            }

            #endregion
        }

        #endregion

        #region Fields

        /// <summary>
        /// Starts signalled because the count starts at zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ManualResetEvent _unlockedEvent = new ManualResetEvent(true);
        /// <summary>
        /// Number of live ScopedLocks; the event stays reset while it is above zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _count;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _countLock = new object();

        #endregion

        #region Properties

        public WaitHandle WaitHandle => _unlockedEvent;

        /// <summary>
        /// Reads the count without a lock, so the answer may already be stale when the caller uses
        /// it.
        /// </summary>
        public bool IsLocked => _count > 0;

        #endregion

        #region Methods

        private void Enter()
        {
            // Holding _isDisposedLock as well makes Enter wait while Dispose is running.
            lock (_isDisposedLock)
            lock (_countLock)
            {
                // Only the 0-to-1 transition resets the event; later entries just raise the count.
                if (Interlocked.Increment(ref _count) == 1)
                {
                    _unlockedEvent.Reset();
                }
            }
        }

        private void Exit()
        {
            lock (_countLock)
            {
                // Only the 1-to-0 transition sets the event, which releases every thread blocked
                // in WaitForUnlock.
                if (Interlocked.Decrement(ref _count) == 0)
                {
                    _unlockedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Blocks until no ScopedLock is held; returns true at once if the section is already
        /// unlocked.
        /// </summary>
        public bool WaitForUnlock()
        {
            return _unlockedEvent.WaitOne();
        }

        /// <summary>
        /// Returns false if the timeout elapses while the section is still held.
        /// </summary>
        public bool WaitForUnlock(int millisecondsTimeout)
        {
            return _unlockedEvent.WaitOne(millisecondsTimeout);
        }

        public bool WaitForUnlock(TimeSpan timeout)
        {
            return _unlockedEvent.WaitOne(timeout);
        }

        private void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    // Waiting first keeps the event alive until every holder has left. Exit takes
                    // only _countLock, so holders can still leave while this wait holds
                    // _isDisposedLock.
                    if (disposing)
                    {
                        _unlockedEvent.WaitOne();
                        _unlockedEvent.Dispose();
                    }

                    _isDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
