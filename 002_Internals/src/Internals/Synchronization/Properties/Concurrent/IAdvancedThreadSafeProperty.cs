/*
 * Extends a thread-safe property with a ValueLock member of type TLock.
 */
namespace Internals.Synchronization.Properties.Concurrent
{
    internal interface IAdvancedThreadSafeProperty<out TValue, out TLock> : IThreadSafeProperty<TValue>
    {
        TLock ValueLock { get; }
    }
}
