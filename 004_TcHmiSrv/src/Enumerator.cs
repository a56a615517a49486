/*
 * Provides a base for enumerators that walk a versioned collection through a disposable iterator
 * object kept in _current. The constructor records the collection's Version. Each explicit
 * MoveNext and Reset compares that record with the live Version and throws
 * InvalidOperationException if they differ. Subclasses supply Current and the protected MoveNext,
 * which moves _current forward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace TcHmiSrv
{
    internal abstract class Enumerator<TCollection, TElements, TIterator>
        : IEnumerator<TElements>
        where TCollection : class, IEnumerable<TElements>, IVersionable
        where TIterator : class, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly uint _version;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected readonly TCollection Collection;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected TIterator _current;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        protected Enumerator(TCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            Collection = collection;
            // The snapshot is taken once, so any later change to Collection.Version makes every
            // further MoveNext or Reset throw, whether the version went up or down.
            _version = collection.Version;
        }

        public abstract TElements Current { get; }
        object IEnumerator.Current => Current;

        protected abstract bool MoveNext();

        bool IEnumerator.MoveNext()
        {
            CheckVersion();
            // The check runs before the subclass step, so a stale enumerator throws instead of
            // advancing.
            return MoveNext();
        }

        void IEnumerator.Reset()
        {
            CheckVersion();
            // Sets the iterator reference back to null. The next MoveNext then starts from that
            // state.
            _current = default;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void CheckVersion()
        {
            if (_version != Collection.Version)
            {
                throw new InvalidOperationException("Collection was modified; enumeration operation may not execute.");
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // The iterator is disposed only on the explicit Dispose path. From the
                    // finalizer, where disposing is false, only the reference is cleared.
                    // _isDisposed turns repeated calls into no-ops.
                    _current?.Dispose();
                }

                _current = default;
                _isDisposed = true;
            }
        }

        ~Enumerator()
        {
            Dispose(false);
        }
    }
}
