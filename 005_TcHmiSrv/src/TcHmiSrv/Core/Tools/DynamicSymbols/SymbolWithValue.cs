using System;
using System.Collections.Generic;
using System.Diagnostics;
using TcHmiSrv.Core.Tools.Queries;
using TcHmiSrv.Core.Tools.Resolving;
using TcHmiSrv.Core.Tools.Resolving.Handlers;
using TcHmiSrv.Core.Tools.Resolving.Resolvers;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Represents an abstract, dynamic <see cref="Symbol"/> with a <see cref="Value"/>.
    /// </summary>
    public abstract class SymbolWithValue : Symbol, IEquatable<SymbolWithValue>
    {
        #region Fields

        /// <summary>
        /// Represents the <see cref="RecursiveResolveHandler{T}"/> for <see cref="Value"/>s.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly RecursiveResolveHandler<Value> s_valueResolveHandler = new RecursiveResolveHandler<Value>(RecursiveValueResolver.DefaultResolver);

        /// <summary>
        /// This field is never null. The constructor substitutes the default comparer when none is
        /// given.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IEqualityComparer<Value> _valueComparer;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Value"/> of this <see cref="SymbolWithValue"/>.
        /// </summary>
        protected abstract Value Value { get; }

        #endregion

        #region Constructors

        protected SymbolWithValue(IEqualityComparer<Value> valueComparer, JsonSchemaValue readValue, JsonSchemaValue writeValue, IDictionary<string, Value> attributes)
        : base(readValue, writeValue, attributes)
        {
            // Passing null selects ValueEqualityComparer.Default, so Equals never has to check the
            // comparer for null.
            _valueComparer = valueComparer ?? ValueEqualityComparer.Default;
        }

        protected SymbolWithValue(IEqualityComparer<Value> valueComparer, JsonSchemaValue readValue, JsonSchemaValue writeValue)
        : this(valueComparer, readValue, writeValue, null)
        {

        }

        protected SymbolWithValue(IEqualityComparer<Value> valueComparer, JsonSchemaValue readValue)
        : this(valueComparer, readValue, null, null)
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified <see cref="SymbolWithValue"/> <paramref name="other"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="SymbolWithValue"/> to compare to this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="SymbolWithValue"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(SymbolWithValue other)
        {
            // This symbol's own comparer decides value equality, and the schemas must match first.
            // Two symbols with equal schemas but different values are unequal here, though
            // Symbol.Equals would call them equal.
            return
            other != null &&
            base.Equals(other) &&
            _valueComparer.Equals(Value, other.Value);
        }

        /// <summary>
        /// Reads the <see cref="Value"/> for the specified <see cref="Queue{T}"/> of <see cref="string"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">A <see cref="Queue{T}"/> of <see cref="string"/> representing a certain branch of elements.</param>
        /// <returns>The read result as <see cref="Value"/>.</returns>
        protected internal override Value Read(Queue<string> elements, Context context)
        {
            // Reads resolve the element path against the current value. The element queue is
            // consumed as the path is followed.
            return s_valueResolveHandler.ReadElements(Value, elements, true);
        }

        /// <summary>
        /// Writes the specified <see cref="Value"/> <paramref name="value"/> for the specified <see cref="Queue{T}"/> of <see cref="string"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">A <see cref="Queue{T}"/> of <see cref="string"/> representing a certain branch of elements.</param>
        /// <param name="value">The <see cref="Value"/> to write.</param>
        /// <returns>The resulting <see cref="Value"/> of the write operation.</returns>
        protected internal override Value Write(Queue<string> elements, Value value, Context context)
        {
            // The current value is copied into a local for the by-ref call. Changes made inside
            // the existing value object persist, but a new root assigned to subValue is discarded
            // and never reaches the stored value.
            Value subValue = Value;
            return s_valueResolveHandler.WriteElements(ref subValue, elements, value, true);
        }

        #region System.Object

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare to this instance.</param>
        /// <returns><c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as SymbolWithValue);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // The hash starts from the schema hash, and a non-null value adds its comparer hash on top.
            // A null value contributes nothing.
            int hashCode = base.GetHashCode();
            Value value = Value;

            if (value != null)
            {
                hashCode += _valueComparer.GetHashCode(value);
            }

            return hashCode;
        }

        #endregion

        #endregion
    }
}
