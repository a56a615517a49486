/*
 * A thread-safe read-once property whose only value comes from the constructor: SetValue always
 * throws, so after one read, or a Reset, only DefaultValue is returned.
 */
using System;

namespace Internals.Synchronization.Properties.Concurrent;

internal class ConcurrentFirstResetProperty<T>(T value, T defaultValue) : ConcurrentAutoResetProperty<T>(value, defaultValue)
{
    public sealed override bool IsReadOnly => true;

    public sealed override void SetValue(T value) => throw new InvalidOperationException("Cannot set the value of a read-only auto reset property.");
}
