/*
 * A reader/writer provider backed by Monitor on a private object. Provider returns a new instance
 * on every access, so two providers obtained from it never share a lock.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Internals.Synchronization.Providers;

internal sealed class MonitoredLockProvider : ExclusiveLockProvider
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _exclusiveLock = new();

    public static IReaderWriterLockProvider Provider => new MonitoredLockProvider();

    protected override IDisposable ExclusiveLock() => new Releaser(_exclusiveLock);

    private MonitoredLockProvider() { }

    private sealed class Releaser : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _lockTaken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _exclusiveLock;

        public Releaser(object exclusiveLock)
        {
            _exclusiveLock = exclusiveLock;
            // The lock is held as soon as the Releaser exists; Monitor is reentrant, so the same
            // thread may nest reads and writes on one provider.
            Monitor.Enter(_exclusiveLock, ref _lockTaken);
        }

        void IDisposable.Dispose()
        {
            // Exit runs only when Enter reported the lock taken, and must happen on the thread
            // that entered.
            if (_lockTaken) Monitor.Exit(_exclusiveLock);
        }
    }
}
