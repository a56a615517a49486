/*
 * Read and write locks come back as IDisposable, so callers release them by disposing, typically
 * with using.
 */
using System;

namespace Internals.Synchronization.Providers
{
    internal interface IReaderWriterLockProvider
    {
        #region Methods

        IDisposable ReadLock();

        IDisposable WriteLock();

        #endregion
    }
}
