/*
 * Guards a single value with a reader/writer lock provider. SafeValue takes the provider's read
 * lock to get and its write lock to set, while UnsafeValue skips locking and throws
 * InvalidOperationException when OnlySafeValue is set. The property owns its provider: disposing
 * the property disposes the provider if it is IDisposable, so a provider must not be shared with
 * another property.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Internals.Synchronization.Properties.Concurrent;
using Internals.Synchronization.Providers;

namespace Internals.Synchronization.Properties.Concurrent;

[DebuggerDisplay("Value = {_value}")]
internal class ThreadSafeProperty<TValue, TProvider> : IThreadSafeProperty<TValue>, IDisposable
    where TProvider : IReaderWriterLockProvider
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TProvider Provider;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _isDisposed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    TValue _value;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly object _isDisposedLock = new();

    public ThreadSafeProperty(TValue value, TProvider provider, bool onlySafeValue = false)
    {
        _value = value;
        ArgumentNullExceptionExtensions.ThrowIfNull(provider, nameof(provider));
        Provider = provider;
        OnlySafeValue = onlySafeValue;
    }

    public void Dispose() => Dispose(true);

    public bool OnlySafeValue { get; }

    public TValue UnsafeValue
    {
        get
        {
            if (OnlySafeValue) throw new InvalidOperationException("Getting the value of the property is only allowed through the thread-safe property.");

            return _value;
        }

        set
        {
            if (OnlySafeValue) throw new InvalidOperationException("Setting the value of the property is only allowed through the thread-safe property.");

            _value = value;
        }
    }

    public TValue SafeValue
    {
        get
        {
            // Each get or set holds the lock only for that one access, so reading SafeValue and
            // writing it back is two separate acquisitions and not atomic; the advanced subclasses
            // expose the lock for compound updates.
            using (Provider.ReadLock()) return _value;
        }

        set
        {
            using (Provider.WriteLock()) _value = value;
        }
    }

    /// <summary>
    /// Converting to TValue reads through SafeValue, so it takes the read lock.
    /// </summary>
    public static implicit operator TValue(ThreadSafeProperty<TValue, TProvider> property) => property.SafeValue;

    protected virtual void Dispose(bool disposing)
    {
        lock (_isDisposedLock)
        {
            // Only the first disposing call disposes the provider; a call with disposing false
            // still sets the flag, so a later Dispose() leaves the provider alone.
            if (!_isDisposed && disposing)
                if (Provider is IDisposable disposableProvider)
                    disposableProvider.Dispose();

            _isDisposed = true;
        }
    }
}
