/*
 * Read-only contract exposing a flag and two nullable values of covariant type TValue.
 */
namespace Internals.Synchronization.Properties.Concurrent
{
    internal interface IThreadSafeProperty<out TValue>
    {
        // MARK: Properties
        bool OnlySafeValue { get; }
        TValue? UnsafeValue { get; }
        TValue? SafeValue { get; }
    }
}
