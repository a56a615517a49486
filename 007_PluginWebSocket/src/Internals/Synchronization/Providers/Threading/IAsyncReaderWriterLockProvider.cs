using System;
using System.Threading.Tasks;

namespace Internals.Synchronization.Providers.Threading;

/// <summary>
///   Defines the interface for an asynchronous provider of reader-writer locks.
/// </summary>
internal interface IAsyncReaderWriterLockProvider
{
#region Methods

   /// <summary>
   ///   Acquires a read lock.
   /// </summary>
   /// <returns>
   ///   A task whose result is the lock that is released on disposal.
   /// </returns>
   Task<IDisposable> ReadLockAsync();

   /// <summary>
   ///   Acquires a write lock.
   /// </summary>
   /// <returns>
   ///   A task whose result is the lock that is released on disposal.
   /// </returns>
   Task<IDisposable> WriteLockAsync();

#endregion
}

/// <summary>
///   Defines the interface for an asynchronous provider of reader-writer locks that exposes its lock.
/// </summary>
/// <typeparam name="TLock">
///   The type of lock.
/// </typeparam>
internal interface IAsyncAdvancedReaderWriterLockProvider<out TLock>
 : IAsyncReaderWriterLockProvider
{
#region Properties

   /// <summary>
   ///   Gets the lock.
   /// </summary>
   TLock Lock { get; }

#endregion
}
