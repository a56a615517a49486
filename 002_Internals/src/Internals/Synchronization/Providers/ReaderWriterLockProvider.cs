/*
 * Supplies read and write locks backed by one ReaderWriterLockSlim. ReadLock and WriteLock each
 * return a Releaser that enters the lock in the requested mode when constructed and exits that
 * same mode when disposed. Lock exposes the ReaderWriterLockSlim itself to callers that need other
 * modes. Each access to Provider creates a new instance, so every consumer gets its own lock
 * unless one instance is passed around. Dispose disposes that lock once.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Internals.Synchronization.Providers
{
    internal sealed class ReaderWriterLockProvider : IAdvancedReaderWriterLockProvider<ReaderWriterLockSlim>, IDisposable
    {
        #region Nested Types

        private enum LockMode
        {
            Read,
            UpgradeableRead,
            Write
        }

        /// <summary>
        /// Stores the mode so that Dispose calls the exit method matching the enter method used.
        /// Exiting a mode that was not entered throws SynchronizationLockException.
        /// </summary>
        private sealed class Releaser : IDisposable
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly LockMode _lockMode;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly ReaderWriterLockSlim _readerWriterLock;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Enters the lock before the constructor returns, so the using block that receives the
            /// releaser runs under the lock. ReaderWriterLockSlim tracks ownership per thread, so
            /// the thread that entered must also be the one that disposes the releaser.
            /// </summary>
            public Releaser(ReaderWriterLockSlim readerWriterLock, LockMode lockMode)
            {
                _readerWriterLock = readerWriterLock ?? throw new ArgumentNullException(nameof(readerWriterLock));
                _lockMode = lockMode;

                switch (_lockMode)
                {
                    case LockMode.Read:
                        _readerWriterLock.EnterReadLock();
                        break;

                    case LockMode.UpgradeableRead:
                        _readerWriterLock.EnterUpgradeableReadLock();
                        break;

                    case LockMode.Write:
                        _readerWriterLock.EnterWriteLock();
                        break;
                }
            }

            #endregion Constructors

            #region Methods (explicit interface implementations)

            void IDisposable.Dispose()
            {
                switch (_lockMode)
                {
                    case LockMode.Read:
                        _readerWriterLock.ExitReadLock();
                        break;

                    case LockMode.UpgradeableRead:
                        _readerWriterLock.ExitUpgradeableReadLock();
                        break;

                    case LockMode.Write:
                        _readerWriterLock.ExitWriteLock();
                        break;
                }
            }

            #endregion Methods (explicit interface implementations)
        }

        #endregion Nested Types

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new();

        /// <summary>
        /// Created with the default constructor, so it does not allow recursion. A thread that
        /// holds the write lock and asks for another lock gets LockRecursionException.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReaderWriterLockSlim _readerWriterLock = new();

        #endregion Fields

        #region Constructors

        private ReaderWriterLockProvider()
        {
        }

        #endregion Constructors

        #region Methods

        public static ReaderWriterLockProvider Provider => new();

        #region Methods (explicit interface implementations)

        ReaderWriterLockSlim IAdvancedReaderWriterLockProvider<ReaderWriterLockSlim>.Lock => _readerWriterLock;

        IDisposable IReaderWriterLockProvider.ReadLock()
        {
            return new Releaser(_readerWriterLock, LockMode.Read);
        }

        IDisposable IReaderWriterLockProvider.WriteLock()
        {
            return new Releaser(_readerWriterLock, LockMode.Write);
        }

        #endregion Methods (explicit interface implementations)

        /// <summary>
        /// The flag, checked under _isDisposedLock, ensures the lock is disposed once even when
        /// Dispose is called again or concurrently. Disposing while a releaser still holds the lock
        /// throws SynchronizationLockException.
        /// </summary>
        public void Dispose()
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    _readerWriterLock.Dispose();
                }

                _isDisposed = true;
            }
        }

        #endregion Methods
    }
}
