/*
 * Extends IThreadSafeProperty with a ValueLock member of type TLock.
 */
#nullable enable

namespace Internals.Synchronization.Properties.Concurrent
{
    internal interface IAdvancedThreadSafeProperty<out TValue, out TLock> : IThreadSafeProperty<TValue>
    {
        TLock ValueLock { get; }
    }
}
