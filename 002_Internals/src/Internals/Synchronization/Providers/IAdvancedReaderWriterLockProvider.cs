/*
 * Adds a Lock property of type TLock to a reader-writer lock provider.
 */
namespace Internals.Synchronization.Providers
{
    internal interface IAdvancedReaderWriterLockProvider<out TLock> : IReaderWriterLockProvider
    {
        #region Properties

        TLock Lock { get; }

        #endregion
    }
}
