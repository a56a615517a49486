/*
 * A ThreadSafeProperty whose provider also exposes its underlying lock object; ValueLock returns
 * the same lock that guards SafeValue, so callers can hold it across several operations on the
 * value.
 */
using System.Threading;
using Internals.Synchronization.Properties.Concurrent;
using Internals.Synchronization.Providers;

namespace Internals.Synchronization.Properties.Concurrent;

internal class AdvancedThreadSafeProperty<TValue, TLock> : ThreadSafeProperty<TValue, IAdvancedReaderWriterLockProvider<TLock>>, IAdvancedThreadSafeProperty<TValue, TLock>
{
    public AdvancedThreadSafeProperty(TValue value, IAdvancedReaderWriterLockProvider<TLock> provider, bool onlySafeValue) : base(value, provider, onlySafeValue)
    { }

    public AdvancedThreadSafeProperty(TValue value, IAdvancedReaderWriterLockProvider<TLock> provider) : base(value, provider)
    { }

    public TLock ValueLock => Provider.Lock;
}
