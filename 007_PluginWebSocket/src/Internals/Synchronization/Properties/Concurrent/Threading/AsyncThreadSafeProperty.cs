/*
 * Keeps one value whose safe reads and writes run under a read lock or a write lock taken from the
 * provider, while UnsafeValue reads it with no lock at all. OnlySafeValue, fixed at construction,
 * decides whether that unlocked read is allowed.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Internals.Synchronization.Providers.Threading;

namespace Internals.Synchronization.Properties.Concurrent.Threading;

/// <summary>
///   A property whose value is read and written under an asynchronous reader/writer lock.
/// </summary>
[DebuggerDisplay("Value = {_value}")]
internal class AsyncThreadSafeProperty<TValue, TProvider> : IAsyncThreadSafeProperty<TValue>
    where TProvider : IAsyncReaderWriterLockProvider
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TProvider Provider;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    TValue _value;

    public AsyncThreadSafeProperty(TValue value, TProvider provider, bool onlySafeValue = false)
    {
        _value = value;
        Provider = provider.ThrowIfNull();
        OnlySafeValue = onlySafeValue;
    }

    public bool OnlySafeValue { get; }

    public TValue UnsafeValue
    {
        get
        {
            // With OnlySafeValue set, the lockless read throws, so callers must use
            // GetSafeValueAsync instead.
            if (OnlySafeValue) throw new InvalidOperationException("Getting the value of the property is only allowed through the thread-safe property.");

            return _value;
        }
    }

    public async Task<TValue> GetSafeValueAsync()
    {
        // The lock is released only when the using block ends, after _value has been read under
        // it.
        using (await Provider.ReadLockAsync().ConfigureAwait(false)) return _value;
    }

    public async Task SetSafeValueAsync(TValue value)
    {
        using (await Provider.WriteLockAsync().ConfigureAwait(false)) _value = value;
    }
}
