/*
 * Declares a property that can be read as SafeValue or UnsafeValue, plus an OnlySafeValue flag.
 */
namespace Internals.Synchronization.Properties.Concurrent
{
    internal interface IThreadSafeProperty<out TValue>
    {
        bool OnlySafeValue { get; }

        TValue UnsafeValue { get; }

        TValue SafeValue { get; }
    }
}
