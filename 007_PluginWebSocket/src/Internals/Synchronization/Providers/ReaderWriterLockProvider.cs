/*
 * A reader/writer provider backed by one ReaderWriterLockSlim. ReadLock and WriteLock return a
 * Releaser that enters the lock in the requested mode in its constructor and exits the same mode
 * when disposed, so a using block holds the lock for its scope. Provider returns a new instance
 * per access, and Dispose disposes the lock once, guarded by a flag under its own lock.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Internals.Synchronization.Providers;

internal sealed class ReaderWriterLockProvider : IAdvancedReaderWriterLockProvider<ReaderWriterLockSlim>, IDisposable
{
    public static ReaderWriterLockProvider Provider => new();

    /// <summary>
    /// Exposes the raw lock to advanced properties, so callers can take it directly in any mode the
    /// slim lock supports.
    /// </summary>
    ReaderWriterLockSlim IAdvancedReaderWriterLockProvider<ReaderWriterLockSlim>.Lock => _readerWriterLock;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly ReaderWriterLockSlim _readerWriterLock = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _isDisposed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly object _isDisposedLock = new();

    private ReaderWriterLockProvider() { }

    IDisposable IReaderWriterLockProvider.ReadLock() => new Releaser(_readerWriterLock, LockMode.Read);

    IDisposable IReaderWriterLockProvider.WriteLock() => new Releaser(_readerWriterLock, LockMode.Write);

    public void Dispose()
    {
        lock (_isDisposedLock)
        {
            if (!_isDisposed) _readerWriterLock.Dispose();

            _isDisposed = true;
        }
    }

    private sealed class Releaser : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly LockMode _lockMode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly ReaderWriterLockSlim _readerWriterLock;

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

        /// <summary>
        /// The slim lock is thread-affine: Dispose must run on the thread that created the
        /// Releaser, so a held lock cannot span an await that resumes on another thread.
        /// </summary>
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
    }

    private enum LockMode
    {
        Read,
        UpgradeableRead,
        Write
    }
}
