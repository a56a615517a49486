/*
 * Extends IThreadSafeProperty with read access to the property's lock, typed as TLock.
 */
namespace Internals.Synchronization.Properties
{
    internal interface IAdvancedThreadSafeProperty<out TValue, out TLock> : IThreadSafeProperty<TValue>
    {
        #region Properties

        TLock ValueLock { get; }

        #endregion
    }
}
