using System.Threading.Tasks;

namespace Internals.Synchronization.Properties.Concurrent.Threading;

/// <summary>
///   Defines the interface for an asynchronous thread-safe property.
/// </summary>
/// <typeparam name="TValue">
///   The type of value.
/// </typeparam>
internal interface IAsyncThreadSafeProperty<TValue>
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

#endregion
#region Methods

   /// <summary>
   ///   Gets the value with synchronization.
   /// </summary>
   /// <returns>
   ///   A task whose result is the value.
   /// </returns>
   Task<TValue> GetSafeValueAsync();

   /// <summary>
   ///   Sets the value with synchronization.
   /// </summary>
   /// <param name="value">
   ///   The value to set.
   /// </param>
   /// <returns>
   ///   A task that represents the set operation.
   /// </returns>
   Task SetSafeValueAsync(TValue value);

#endregion
}

/// <summary>
///   Defines the interface for an asynchronous thread-safe property that exposes its lock.
/// </summary>
/// <typeparam name="TValue">
///   The type of value.
/// </typeparam>
/// <typeparam name="TLock">
///   The type of lock.
/// </typeparam>
internal interface IAsyncAdvancedThreadSafeProperty<TValue, out TLock>
 : IAsyncThreadSafeProperty<TValue>
{
#region Properties

   /// <summary>
   ///   Gets the lock of the value.
   /// </summary>
   TLock ValueLock { get; }

#endregion
}
