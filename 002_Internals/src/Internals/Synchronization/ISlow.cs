/*
 * Exposes a value through Value, with a covariant type parameter.
 */
namespace Internals.Synchronization
{
    internal interface ISlow<out T>
    {
        #region Properties

        T Value { get; }

        #endregion
    }
}
