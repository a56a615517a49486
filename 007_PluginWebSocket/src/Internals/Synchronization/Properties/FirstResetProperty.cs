/*
 * Read-once property without locking whose value comes only from the constructor, since SetValue
 * always throws; afterwards DefaultValue is returned.
 */
using System;

namespace Internals.Synchronization.Properties;

internal class FirstResetProperty<T>(T value, T defaultValue) : AutoResetProperty<T>(value, defaultValue)
{
    public sealed override bool IsReadOnly => true;

    public sealed override void SetValue(T value) => throw new InvalidOperationException("Cannot set the value of a read-only auto reset property.");
}
