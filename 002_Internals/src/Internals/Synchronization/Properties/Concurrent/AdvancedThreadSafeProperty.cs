/*
 * Extends the thread-safe property with access to the provider's underlying lock object, so
 * callers can use lock operations other than a plain read or write around several steps. The form
 * with one type parameter uses a ReaderWriterLockSlim from ReaderWriterLockProvider, and each
 * instance gets its own lock.
 */
using Internals.Synchronization.Providers;
using System.Threading;

namespace Internals.Synchronization.Properties.Concurrent
{
    internal class AdvancedThreadSafeProperty<TValue, TLock> : ThreadSafeProperty<TValue, IAdvancedReaderWriterLockProvider<TLock>>, IAdvancedThreadSafeProperty<TValue, TLock>
    {
        #region Constructors

        public AdvancedThreadSafeProperty(TValue value, IAdvancedReaderWriterLockProvider<TLock> provider, bool onlySafeValue)
            : base(value, provider, onlySafeValue)
        {
        }

        public AdvancedThreadSafeProperty(TValue value, IAdvancedReaderWriterLockProvider<TLock> provider)
            : this(value, provider, false)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// A caller holding this lock's write lock should use UnsafeValue rather than SafeValue on
        /// the same thread. The default-constructed ReaderWriterLockSlim does not allow recursion,
        /// so entering it again there throws.
        /// </summary>
        public TLock ValueLock => Provider.Lock;

        #endregion Properties
    }

    internal class AdvancedThreadSafeProperty<TValue> : AdvancedThreadSafeProperty<TValue, ReaderWriterLockSlim>
    {
        #region Constructors

        public AdvancedThreadSafeProperty(TValue value, bool onlySafeValue) :
            base(value, ReaderWriterLockProvider.Provider, onlySafeValue)
        {
        }

        public AdvancedThreadSafeProperty(TValue value) :
            base(value, ReaderWriterLockProvider.Provider)
        {
        }

        #endregion Constructors
    }
}
