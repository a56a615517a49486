/*
 * Binds the advanced property to ReaderWriterLockSlim; ReaderWriterLockProvider.Provider builds a
 * new provider on each access, so each instance gets its own lock, and the one-argument
 * constructor leaves OnlySafeValue false.
 */
using System.Threading;
using Internals.Synchronization.Properties.Concurrent;
using Internals.Synchronization.Providers;

namespace Internals.Synchronization.Properties.Concurrent;

internal sealed class AdvancedThreadSafeProperty<TValue>(TValue value, bool onlySafeValue) :
    AdvancedThreadSafeProperty<TValue, ReaderWriterLockSlim>(value, ReaderWriterLockProvider.Provider, onlySafeValue)
{
    public AdvancedThreadSafeProperty(TValue value) : this(value, false)
    { }
}
