/*
 * Adapts a single exclusive lock to the reader/writer provider interface by handing out the same
 * lock for reads and writes, so readers also exclude one another.
 */
using System;

namespace Internals.Synchronization.Providers;

internal abstract class ExclusiveLockProvider : IReaderWriterLockProvider
{
    IDisposable IReaderWriterLockProvider.ReadLock() => ExclusiveLock();

    IDisposable IReaderWriterLockProvider.WriteLock() => ExclusiveLock();

    protected abstract IDisposable ExclusiveLock();
}
