/*
 * Thread-safe properties whose lock provider also exposes a lock object, which is republished as
 * ValueLock. The single-parameter form fixes the lock type to ReaderWriterLockSlim and takes its
 * provider from the static ReaderWriterLockProvider.Provider.
 */
namespace Internals.Synchronization.Properties
{
    using System.Threading;
    using Internals.Synchronization.Providers;

    internal class AdvancedThreadSafeProperty<TValue, TLock> :
        ThreadSafeProperty<TValue, IAdvancedReaderWriterLockProvider<TLock>>,
        IAdvancedThreadSafeProperty<TValue, TLock>
    {
        #region Properties

        /// <summary>
        /// Reads the lock from the provider on each access and returns it as-is.
        /// </summary>
        public TLock ValueLock => _provider.Lock;

        #endregion

        #region Constructors

        public AdvancedThreadSafeProperty(TValue value, IAdvancedReaderWriterLockProvider<TLock> provider, bool onlySafeValue) : base(value, provider, onlySafeValue)
        {
        }

        public AdvancedThreadSafeProperty(TValue value, IAdvancedReaderWriterLockProvider<TLock> provider) : base(value, provider)
        {
        }

        #endregion
    }

    internal class AdvancedThreadSafeProperty<TValue> : AdvancedThreadSafeProperty<TValue, ReaderWriterLockSlim>
    {
        #region Constructors

        /// <summary>
        /// Every instance built by these constructors gets its provider from the static
        /// ReaderWriterLockProvider.Provider.
        /// </summary>
        public AdvancedThreadSafeProperty(TValue value, bool onlySafeValue) : base(value, ReaderWriterLockProvider.Provider, onlySafeValue)
        {
        }

        public AdvancedThreadSafeProperty(TValue value) : base(value, ReaderWriterLockProvider.Provider)
        {
        }

        #endregion
    }
}
