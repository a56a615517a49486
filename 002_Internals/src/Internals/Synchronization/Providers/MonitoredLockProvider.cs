/*
 * Supplies an exclusive lock built on Monitor: each ExclusiveLock call enters the instance's lock
 * object and returns a releaser that exits it on dispose. Each access to Provider creates a new
 * instance with its own lock object. Callers are therefore synchronized with each other only when
 * they share one instance.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Internals.Synchronization.Providers
{
    internal sealed class MonitoredLockProvider : ExclusiveLockProvider
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _exclusiveLock = new();

        #endregion Fields

        #region Constructors

        private MonitoredLockProvider()
        {
        }

        #endregion Constructors

        #region Methods

        public static IReaderWriterLockProvider Provider => new MonitoredLockProvider();

        protected override IDisposable ExclusiveLock()
        {
            return new Releaser(_exclusiveLock);
        }

        #endregion Methods

        #region Nested Types

        private sealed class Releaser : IDisposable
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _lockTaken;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _exclusiveLock;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Monitor.Enter sets _lockTaken only once the lock is acquired, and Dispose exits only
            /// when it was set. Dispose must run on the thread that entered, because Monitor.Exit
            /// from another thread throws SynchronizationLockException, so no await may sit between
            /// taking and releasing the lock.
            /// </summary>
            public Releaser(object exclusiveLock)
            {
                _exclusiveLock = exclusiveLock;
                Monitor.Enter(_exclusiveLock, ref _lockTaken);
            }

            #endregion Constructors

            #region Methods (explicit interface implementations)

            void IDisposable.Dispose()
            {
                if (_lockTaken)
                {
                    Monitor.Exit(_exclusiveLock);
                }
            }

            #endregion Methods (explicit interface implementations)
        }

        #endregion Nested Types
    }
}
