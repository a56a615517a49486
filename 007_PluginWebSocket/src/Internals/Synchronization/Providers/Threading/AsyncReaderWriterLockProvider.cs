/*
 * A reader/writer provider backed by AsyncReaderWriterLock, whose locks are awaited rather than
 * blocked on and can be held across awaits. Each instance creates its own JoinableTaskContext and
 * lock, Provider returns a new instance per access, and Dispose disposes the lock once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace Internals.Synchronization.Providers.Threading;

internal sealed class AsyncReaderWriterLockProvider : IAsyncAdvancedReaderWriterLockProvider<AsyncReaderWriterLock>, IDisposable
{
    public static AsyncReaderWriterLockProvider Provider => new();

    AsyncReaderWriterLock IAsyncAdvancedReaderWriterLockProvider<AsyncReaderWriterLock>.Lock => _readerWriterLock;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly AsyncReaderWriterLock _readerWriterLock;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _isDisposed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly JoinableTaskContext _context = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly object _isDisposedLock = new();

    /// <summary>
    /// _context is a field initializer, so it is set before this body passes it on; false turns off
    /// diagnostic capture in the lock.
    /// </summary>
    private AsyncReaderWriterLockProvider() => _readerWriterLock = new AsyncReaderWriterLock(_context, false);

    async Task<IDisposable> IAsyncReaderWriterLockProvider.ReadLockAsync()
    {
        // The awaited releaser is boxed to IDisposable; disposing it releases the read lock.
        var result = await _readerWriterLock.ReadLockAsync();

        return result;
    }

    async Task<IDisposable> IAsyncReaderWriterLockProvider.WriteLockAsync()
    {
        var result = await _readerWriterLock.WriteLockAsync();

        return result;
    }

    public void Dispose()
    {
        lock (_isDisposedLock)
        {
            if (!_isDisposed) _readerWriterLock.Dispose();

            _isDisposed = true;
        }
    }
}
