using System;

namespace Internals.Synchronization.Providers;

/// <summary>
///   Defines the interface for a provider of reader-writer locks.
/// </summary>
internal interface IReaderWriterLockProvider
{
#region Methods

   /// <summary>
   ///   Acquires a read lock.
   /// </summary>
   /// <returns>
   ///   The lock that is released on disposal.
   /// </returns>
   IDisposable ReadLock();

   /// <summary>
   ///   Acquires a write lock.
   /// </summary>
   /// <returns>
   ///   The lock that is released on disposal.
   /// </returns>
   IDisposable WriteLock();

#endregion
}

/// <summary>
///   Defines the interface for a provider of reader-writer locks that exposes its lock.
/// </summary>
/// <typeparam name="TLock">
///   The type of lock.
/// </typeparam>
internal interface IAdvancedReaderWriterLockProvider<out TLock>
 : IReaderWriterLockProvider
{
#region Properties

   /// <summary>
   ///   Gets the lock.
   /// </summary>
   TLock Lock { get; }

#endregion
}
