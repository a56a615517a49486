namespace Internals.Synchronization.Properties.Concurrent;

/// <summary>
///   Defines the interface for a thread-safe property.
/// </summary>
/// <typeparam name="TValue">
///   The type of value.
/// </typeparam>
internal interface IThreadSafeProperty<out TValue>
{
#region Properties

   /// <summary>
   ///   Gets a value indicating whether only the safe value may be used or not.
   /// </summary>
   bool OnlySafeValue { get; }

   /// <summary>
   ///   Gets the value without synchronization.
   /// </summary>
   TValue UnsafeValue { get; }

   /// <summary>
   ///   Gets the value with synchronization.
   /// </summary>
   TValue SafeValue { get; }

#endregion
}

/// <summary>
///   Defines the interface for a thread-safe property that exposes its lock.
/// </summary>
/// <typeparam name="TValue">
///   The type of value.
/// </typeparam>
/// <typeparam name="TLock">
///   The type of lock.
/// </typeparam>
internal interface IAdvancedThreadSafeProperty<out TValue, out TLock>
 : IThreadSafeProperty<TValue>
{
#region Properties

   /// <summary>
   ///   Gets the lock of the value.
   /// </summary>
   TLock ValueLock { get; }

#endregion
}
