/*
 * Fixes the provider type to the IReaderWriterLockProvider interface, so any provider
 * implementation can be passed, and the two-argument constructor leaves OnlySafeValue false.
 */
using Internals.Synchronization.Providers;

namespace Internals.Synchronization.Properties.Concurrent;

internal sealed class ThreadSafeProperty<TValue>(TValue value, IReaderWriterLockProvider provider, bool onlySafeValue) : ThreadSafeProperty<TValue,
    IReaderWriterLockProvider>(value, provider, onlySafeValue)
{
    public ThreadSafeProperty(TValue value, IReaderWriterLockProvider provider) : this(value, provider, false)
    { }
}
