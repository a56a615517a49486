/*
 * Extends the reader/writer lock provider with a Lock property of covariant type TLock.
 */
namespace Internals.Synchronization.Providers
{
    internal interface IAdvancedReaderWriterLockProvider<out TLock> :
        IReaderWriterLockProvider
    {
        // MARK: Properties
        TLock Lock { get; }
    }
}
