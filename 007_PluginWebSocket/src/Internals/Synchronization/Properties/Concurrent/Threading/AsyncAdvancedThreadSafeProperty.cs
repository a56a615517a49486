/*
 * An async thread-safe property whose provider also exposes its lock object; ValueLock returns the
 * provider's Lock, and the two-argument constructor passes false for onlySafeValue.
 */
using Internals.Synchronization.Properties.Concurrent.Threading;
using Internals.Synchronization.Providers.Threading;
using Microsoft.VisualStudio.Threading;

namespace Internals.Synchronization.Properties.Concurrent.Threading;

internal class AsyncAdvancedThreadSafeProperty<TValue, TLock>(TValue value, IAsyncAdvancedReaderWriterLockProvider<TLock> provider,
    bool onlySafeValue) : AsyncThreadSafeProperty<TValue, IAsyncAdvancedReaderWriterLockProvider<TLock>>(value, provider, onlySafeValue),
    IAsyncAdvancedThreadSafeProperty<TValue, TLock>
{
    public AsyncAdvancedThreadSafeProperty(TValue value, IAsyncAdvancedReaderWriterLockProvider<TLock> provider) : this(value, provider, false)
    { }

    public TLock ValueLock => Provider.Lock;
}
