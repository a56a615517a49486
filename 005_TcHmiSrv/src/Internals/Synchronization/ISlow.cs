/*
 * Declares a holder that exposes a value of type T.
 */
#nullable enable

namespace Internals.Synchronization
{
    internal interface ISlow<out T>
    {
        T Value { get; }
    }
}
