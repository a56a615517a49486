/*
 * Single-threaded boolean flag: the constructor value is read once, then its negation;
 * parameterless means true once, then false.
 */
namespace Internals.Synchronization.Properties;

internal sealed class FirstResetProperty(bool value) : FirstResetProperty<bool>(value, !value)
{
    public FirstResetProperty()
        : this(true)
    { }
}
