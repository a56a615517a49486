/*
 * Wraps the async read, upgradeable-read and write locks of a Microsoft.VisualStudio.Threading
 * AsyncReaderWriterLock in blocking calls. Each public method passes its lock kind to Lock. Lock
 * starts LockAsync and waits on the task's Result, so the caller's thread blocks until the lock is
 * granted. The caller gets an IDisposable and releases the lock by disposing it.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Internals.AsyncLocks.Extensions {
    internal static class AsyncReaderWriterLockExtensions {

        private enum LockType {
            Read,
            Upgradeable,
            Write
        }

        /// <summary>
        /// Because this method is async, the null check and the unknown-kind exception are stored
        /// in the returned task rather than thrown at the call. Lock surfaces them through Result.
        /// </summary>
        private static async Task< IDisposable > LockAsync(this AsyncReaderWriterLock readerWriterLock, LockType type, CancellationToken cancellationToken) {
            if ( readerWriterLock == null ) {
                throw new ArgumentNullException( nameof(readerWriterLock) );
            }

            switch ( type ) {
                case LockType.Read:
                    return await readerWriterLock.ReadLockAsync( cancellationToken );
                case LockType.Upgradeable:
                    return await readerWriterLock.UpgradeableReadLockAsync( cancellationToken );
                case LockType.Write:
                    return await readerWriterLock.WriteLockAsync( cancellationToken );
                default:
                    throw new ArgumentException( $"Unknown lock type: {type}", nameof(type) );
            }
        }

        /// <summary>
        /// Result blocks until the lock is held. Any failure, including cancellation by the token,
        /// is rethrown wrapped in an AggregateException rather than as the original exception.
        /// </summary>
        private static IDisposable Lock(this AsyncReaderWriterLock readerWriterLock, LockType type, CancellationToken cancellationToken) {
            var task = LockAsync( readerWriterLock, type, cancellationToken );
            return task.Result;
        }

        public static IDisposable ReadLock(this AsyncReaderWriterLock readerWriterLock, CancellationToken cancellationToken = default( CancellationToken ) ) {
            return Lock( readerWriterLock, LockType.Read, cancellationToken );
        }

        public static IDisposable UpgradeableLock(this AsyncReaderWriterLock readerWriterLock, CancellationToken cancellationToken = default( CancellationToken ) ) {
            return Lock( readerWriterLock, LockType.Upgradeable, cancellationToken );
        }

        public static IDisposable WriteLock(this AsyncReaderWriterLock readerWriterLock, CancellationToken cancellationToken = default( CancellationToken ) ) {
            return Lock( readerWriterLock, LockType.Write, cancellationToken );
        }

    }
}
