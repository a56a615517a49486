/*
 * Makes AutoResetProperty usable from several threads by running each overridden member under one
 * private lock.
 */
using System.Diagnostics;

namespace Internals.Synchronization.Properties.Concurrent;

internal class ConcurrentAutoResetProperty<T> : AutoResetProperty<T>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly object _valueLock = new();

    public ConcurrentAutoResetProperty(T value, T defaultValue) : base(value, defaultValue)
    { }

    public ConcurrentAutoResetProperty(T defaultValue) : base(defaultValue)
    { }

    public ConcurrentAutoResetProperty()
    { }

    public override bool IsAvailable
    {
        get
        {
            lock (_valueLock) return base.IsAvailable;
        }
    }

    public override T GetValue()
    {
        // The lock makes the read-and-clear in GetValue atomic: of several threads reading at
        // once, only one receives the stored value and the rest get DefaultValue.
        lock (_valueLock) return base.GetValue();
    }

    public override void SetValue(T value)
    {
        lock (_valueLock) base.SetValue(value);
    }

    public override void Reset()
    {
        lock (_valueLock) base.Reset();
    }
}
