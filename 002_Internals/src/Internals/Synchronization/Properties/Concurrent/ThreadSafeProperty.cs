/*
 * Stores a value guarded by a reader-writer lock provider. SafeValue holds the provider's read or
 * write lock for one get or set. UnsafeValue reads or writes the field with no lock and is refused
 * when OnlySafeValue is set. Disposing the property disposes the provider if the provider is
 * disposable. The variant with one type parameter fixes the provider type to the interface.
 */
using Internals.Synchronization.Providers;
using System;
using System.Diagnostics;

namespace Internals.Synchronization.Properties.Concurrent
{
    [DebuggerDisplay("Value = {" + nameof(_value) + "}")]
    internal class ThreadSafeProperty<TValue, TProvider> : IThreadSafeProperty<TValue> where TProvider : IReaderWriterLockProvider
    {
        #region Constructors

        /// <summary>
        /// Properties built with the same provider object share its lock, and disposing any one of
        /// them disposes that provider.
        /// </summary>
        public ThreadSafeProperty(TValue value, TProvider provider, bool onlySafeValue = false)
        {
            _value = value;

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            Provider = provider;

            OnlySafeValue = onlySafeValue;
        }

        #endregion Constructors

        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly TProvider Provider;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TValue _value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new();

        #endregion Properties

        #region Methods

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion Methods

        #region Properties (implementation of IThreadSafeProperty<T>)

        /// <summary>
        /// Set at construction. When true, the value can be reached only through SafeValue.
        /// </summary>
        public bool OnlySafeValue { get; }

        /// <summary>
        /// Bypasses the lock, so it suits single-threaded phases or code that already holds the
        /// provider's lock. With OnlySafeValue set, both accessors throw InvalidOperationException.
        /// </summary>
        public TValue UnsafeValue
        {
            get
            {
                if (OnlySafeValue)
                {
                    throw new InvalidOperationException("Getting the value of the property is only allowed through the thread-safe property.");
                }
                else
                {
                    return _value;
                }
            }
            set
            {
                if (OnlySafeValue)
                {
                    throw new InvalidOperationException("Setting the value of the property is only allowed through the thread-safe property.");
                }
                else
                {
                    _value = value;
                }
            }
        }

        public TValue SafeValue
        {
            get
            {
                // The releaser from ReadLock is disposed when the using block ends, after the
                // field has been read, so the lock is held only for that read.
                using (Provider.ReadLock())
                {
                    return _value;
                }
            }
            set
            {
                // The write lock excludes concurrent SafeValue readers, so a reader never sees a
                // partly written struct value.
                using (Provider.WriteLock())
                {
                    _value = value;
                }
            }
        }

        #endregion Properties (implementation of IThreadSafeProperty<T>)

        #region Operators

        /// <summary>
        /// Reads through SafeValue, so the conversion takes the read lock.
        /// </summary>
        public static implicit operator TValue(ThreadSafeProperty<TValue, TProvider> property) =>
            property.SafeValue;

        #endregion Operators

        #region Methods (implementation of IDisposable)

        /// <summary>
        /// Holding _isDisposedLock means concurrent Dispose calls dispose the provider at most
        /// once. Only a disposable provider is disposed. After that, SafeValue on a
        /// ReaderWriterLockProvider throws ObjectDisposedException from the disposed
        /// ReaderWriterLockSlim.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        (Provider as IDisposable)?.Dispose();
                    }
                }

                _isDisposed = true;
            }
        }

        #endregion Methods (implementation of IDisposable)
    }

    internal class ThreadSafeProperty<TValue> : ThreadSafeProperty<TValue, IReaderWriterLockProvider>
    {
        #region Constructors

        public ThreadSafeProperty(TValue value, IReaderWriterLockProvider provider, bool onlySafeValue) :
            base(value, provider, onlySafeValue)
        {
        }

        public ThreadSafeProperty(TValue value, IReaderWriterLockProvider provider) :
            this(value, provider, false)
        {
        }

        #endregion Constructors
    }
}
