/*
 * Adapts a single exclusive lock to the reader-writer interface by handing out the same lock for
 * reads and writes, so readers exclude each other as well as writers. Subclasses supply
 * ExclusiveLock, whose returned object releases the lock when disposed.
 */
using System;

namespace Internals.Synchronization.Providers
{
    internal abstract class ExclusiveLockProvider : IReaderWriterLockProvider
    {
        #region Methods (definitions)

        protected abstract IDisposable ExclusiveLock();

        #endregion Methods (definitions)

        #region Methods (explicit interface implementations)

        IDisposable IReaderWriterLockProvider.ReadLock()
        {
            return this.ExclusiveLock();
        }

        IDisposable IReaderWriterLockProvider.WriteLock()
        {
            return this.ExclusiveLock();
        }

        #endregion Methods (explicit interface implementations)
    }
}
