/*
 * Binds the async advanced property to AsyncReaderWriterLock from
 * Microsoft.VisualStudio.Threading; AsyncReaderWriterLockProvider.Provider creates a new provider
 * on each access, so each instance has its own lock.
 */
using Internals.Synchronization.Properties.Concurrent.Threading;
using Internals.Synchronization.Providers.Threading;
using Microsoft.VisualStudio.Threading;

namespace Internals.Synchronization.Properties.Concurrent.Threading;

internal class AsyncAdvancedThreadSafeProperty<TValue>(TValue value, bool onlySafeValue) : AsyncAdvancedThreadSafeProperty<TValue, AsyncReaderWriterLock>(value,
    AsyncReaderWriterLockProvider.Provider, onlySafeValue)
{
    public AsyncAdvancedThreadSafeProperty(TValue value) : this(value, false) { }
}
