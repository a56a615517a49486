using System.Collections.Generic;
using System.Diagnostics;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Represents a dynamic <see cref="Symbol"/> with a direct <see cref="Value"/>.
    /// </summary>
    public class SymbolWithDirectValue : SymbolWithValue
    {
        #region Fields

        /// <summary>
        /// This holds the current value directly. It is replaced only by SetValue, and it may be
        /// null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Value _value;

        #endregion

        #region Properties

        /// <summary>
        /// Reads, writes, equality and hashing in the base class all go through this property, so
        /// they always see the latest value set.
        /// </summary>
        protected override Value Value => _value;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolWithDirectValue"/> class.
        /// </summary>
        /// <param name="value">The initial <see cref="Value"/>.</param>
        /// <param name="valueComparer">The <see cref="IEqualityComparer{T}"/> used to compare <see cref="Value"/>s. If <see langword="null"/> the default comparer is used.</param>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        /// <param name="writeValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing write access. May be <see langword="null"/> if the current user is not allowed to write this <see cref="Symbol"/>'s value.</param>
        /// <param name="attributes">The attributes of this <see cref="Symbol"/>. May be <see langword="null"/> to represent that no attributes are set.</param>
        public SymbolWithDirectValue(Value value, IEqualityComparer<Value> valueComparer, JsonSchemaValue readValue, JsonSchemaValue writeValue, IDictionary<string, Value> attributes)
        : base(valueComparer, readValue, writeValue, attributes)
        {
            // The initial value is stored as given and is not checked against the read or write
            // schema.
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolWithDirectValue"/> class.
        /// </summary>
        /// <param name="value">The initial <see cref="Value"/>.</param>
        /// <param name="valueComparer">The <see cref="IEqualityComparer{T}"/> used to compare <see cref="Value"/>s. If <see langword="null"/> the default comparer is used.</param>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        /// <param name="writeValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing write access. May be <see langword="null"/> if the current user is not allowed to write this <see cref="Symbol"/>'s value.</param>
        public SymbolWithDirectValue(Value value, IEqualityComparer<Value> valueComparer, JsonSchemaValue readValue, JsonSchemaValue writeValue)
        : this(value, valueComparer, readValue, writeValue, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolWithDirectValue"/> class.
        /// </summary>
        /// <param name="value">The initial <see cref="Value"/>.</param>
        /// <param name="valueComparer">The <see cref="IEqualityComparer{T}"/> used to compare <see cref="Value"/>s. If <see langword="null"/> the default comparer is used.</param>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        public SymbolWithDirectValue(Value value, IEqualityComparer<Value> valueComparer, JsonSchemaValue readValue)
        : this(value, valueComparer, readValue, null, null)
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Replacing the value changes Equals and GetHashCode. Do not call this while the symbol is
        /// used as a key in a hash-based collection. The new value is not validated against the
        /// schema.
        /// </summary>
        public void SetValue(Value value)
        {
            _value = value;
        }

        #endregion
    }
}
