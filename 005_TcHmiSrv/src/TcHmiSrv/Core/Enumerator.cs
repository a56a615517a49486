/*
 * A struct enumerator that wraps an IEnumerator<TInput> and maps each element through a Converter
 * as it is read. Moving, resetting and disposal pass straight through to the wrapped enumerator.
 */
namespace TcHmiSrv.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal struct Enumerator<TInput, TOutput> : IEnumerator<TOutput>
    {
        #region Properties

        /// <summary>
        /// The converter runs on every read of Current, so reading it twice converts twice and no
        /// result is cached.
        /// </summary>
        public TOutput Current => _converter.Invoke(_enumerator.Current);

        object IEnumerator.Current => Current;

        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IEnumerator<TInput> _enumerator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Converter<TInput, TOutput> _converter;

        #endregion

        #region Constructors

        public Enumerator(IEnumerator<TInput> enumerator, Converter<TInput, TOutput> converter)
        {
            _enumerator = enumerator ?? throw new ArgumentNullException(nameof(enumerator));
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies of this struct share the same wrapped enumerator reference, so advancing or
        /// disposing through one copy affects all of them.
        /// </summary>
        void IDisposable.Dispose()
        {
            _enumerator.Dispose();
        }

        bool IEnumerator.MoveNext()
        {
            return _enumerator.MoveNext();
        }

        void IEnumerator.Reset()
        {
            _enumerator.Reset();
        }

        #endregion
    }
}
