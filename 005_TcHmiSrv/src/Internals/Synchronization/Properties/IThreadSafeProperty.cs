/*
 * Read-only view of a value with a locked getter, an unlocked getter, and a flag saying whether
 * unlocked access is refused.
 */
namespace Internals.Synchronization.Properties
{
    internal interface IThreadSafeProperty<out TValue>
    {
        #region Properties

        bool OnlySafeValue { get; }

        TValue SafeValue { get; }

        TValue UnsafeValue { get; }

        #endregion
    }
}
