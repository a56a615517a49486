using System;

// MARK: Using Directives

namespace Internals.Synchronization.Providers
{
    /// <summary>
    /// Each method returns a scope that holds the lock until it is disposed, so callers wrap it in
    /// a using block.
    /// </summary>
    internal interface IReaderWriterLockProvider
    {
        // MARK: Methods
        IDisposable ReadLock();
        IDisposable WriteLock();
    }
}
