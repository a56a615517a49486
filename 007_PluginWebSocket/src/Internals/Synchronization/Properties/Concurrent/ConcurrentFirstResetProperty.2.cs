/*
 * Boolean flag that reads as the constructor value once, then as its negation; the parameterless
 * form yields true once, then false.
 */
namespace Internals.Synchronization.Properties.Concurrent;

internal sealed class ConcurrentFirstResetProperty(bool value) : ConcurrentFirstResetProperty<bool>(value, !value)
{
    public ConcurrentFirstResetProperty()
        : this(true)
    { }
}
