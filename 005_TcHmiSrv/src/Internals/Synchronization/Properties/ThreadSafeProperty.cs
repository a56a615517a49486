/*
 * Holds a value guarded by a pluggable reader/writer lock provider. SafeValue reads under the
 * provider's read lock and writes under its write lock. UnsafeValue skips locking and is refused
 * entirely when the property was built with onlySafeValue. The implicit conversion goes through
 * SafeValue, so using the property as a TValue also takes the read lock. Disposal disposes the
 * provider when it implements IDisposable.
 */
namespace Internals.Synchronization.Properties
{
    using System;
    using System.Diagnostics;
    using Internals.Synchronization.Providers;

    [DebuggerDisplay("Value = {" + nameof(_value) + "}")]
    internal class ThreadSafeProperty<TValue, TProvider> : IThreadSafeProperty<TValue>, IDisposable where TProvider : IReaderWriterLockProvider
    {
        #region Properties

        public bool OnlySafeValue => _onlySafeValue;

        public TValue SafeValue
        {
            get
            {
                // lockTaken starts false so the finally block releases only a lock that
                // EnterReadLock reported as taken, even if entering throws.
                var lockTaken = false;
                try
                {
                    var provider = _provider;
                    provider.EnterReadLock(out lockTaken);
                    // The value is read before finally runs, so the read lock covers the read.
                    return _value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        var provider = _provider;
                        provider.ExitReadLock();
                    }
                }
            }
            set
            {
                // Same pattern as the getter, but with the write lock so the assignment excludes
                // readers and other writers.
                var lockTaken = false;
                try
                {
                    var provider = _provider;
                    provider.EnterWriteLock(out lockTaken);
                    _value = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        var provider = _provider;
                        provider.ExitWriteLock();
                    }
                }
            }
        }

        public TValue UnsafeValue
        {
            get
            {
                // With onlySafeValue set, both the getter and the setter throw, so every access
                // has to go through the locked path.
                if (_onlySafeValue)
                {
                    throw new InvalidOperationException("Getting the value of the property is only allowed through the thread-safe property.");
                }

                return _value;
            }
            set
            {
                if (_onlySafeValue)
                {
                    throw new InvalidOperationException("Setting the value of the property is only allowed through the thread-safe property.");
                }

                // No lock is taken, so this write isn't excluded from concurrent SafeValue access.
                _value = value;
            }
        }

        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _onlySafeValue;
        /// <summary>
        /// Readable by derived types such as AdvancedThreadSafeProperty, which exposes the
        /// provider's lock.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly TProvider _provider;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TValue _value;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        #endregion

        #region Constructors

        public ThreadSafeProperty(TValue value, TProvider provider, bool onlySafeValue)
        {
            _value = value;
            // A null provider throws ArgumentNullException; any value, null included, is accepted.
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            _provider = provider;
            _onlySafeValue = onlySafeValue;
        }

        public ThreadSafeProperty(TValue value, TProvider provider) : this(value, provider, false)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts by reading SafeValue, so it takes the read lock; a null property throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator TValue(ThreadSafeProperty<TValue, TProvider> property)
        {
            return property.SafeValue;
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        // Disposes the provider only when it implements IDisposable; any other
                        // provider is left untouched.
                        if (_provider is IDisposable provider)
                        {
                            provider.Dispose();
                        }
                    }	
                }

                // The flag is set even when disposing is false, so a later Dispose(true) won't
                // dispose the provider.
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #endregion
    }

    internal class ThreadSafeProperty<TValue> : ThreadSafeProperty<TValue, IReaderWriterLockProvider>
    {
        #region Constructors

        public ThreadSafeProperty(TValue value, IReaderWriterLockProvider provider, bool onlySafeValue) : base(value, provider, onlySafeValue)
        {
        }

        public ThreadSafeProperty(TValue value, IReaderWriterLockProvider provider) : base(value, provider)
        {
        }

        /// <summary>
        /// true selects ReaderWriterLockProvider.Provider and false selects
        /// MonitoredLockProvider.Provider.
        /// </summary>
        public ThreadSafeProperty(TValue value, bool readerWriter) : this(value, readerWriter ? ReaderWriterLockProvider.Provider : MonitoredLockProvider.Provider)
        {
        }
        
        /// <summary>
        /// Defaults to MonitoredLockProvider.Provider by passing readerWriter as false.
        /// </summary>
        public ThreadSafeProperty(TValue value) : this(value, false)
        {
        }
        
        #endregion
    }
}
