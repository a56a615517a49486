using System;
using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiSrv.Core.Tools.Json
{
    /// <summary>
    /// Provides a thin object model that allows a <see cref="Value"/> to contain JSON.
    /// </summary>
    public partial class JsonValue : Value, IEquatable<JsonValue>
    {
        #region Constructors

        /// <summary>
        /// Holds the JSON text of the specified value.
        /// </summary>
        /// <param name="value">The value to write as JSON.</param>
        public JsonValue(Value value)
            : base(value.ThrowIfNull().ToJson())
        {
        }

        #endregion Constructors

        #region Internal Fields

        /// <summary>
        /// Marks every JsonValue as holding raw JSON text rather than a typed value.
        /// </summary>
        internal sealed override bool ContainsJsonCore => true;

        #endregion Internal Fields

        #region Public Methods: Implementations From "System.IEquatable"

        /// <summary>
        /// Detects whether the specified JSON value is equal to the current object.
        /// </summary>
        /// <param name="other">The other JSON value.</param>
        /// <returns><c>true</c> if the two JSON values are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(JsonValue? other)
        {
            if (other == null)
                return false;

            return string.Equals((string)(Value)this, (string)(Value)other, StringComparison.Ordinal);
        }

        #endregion Public Methods: Implementations From "System.IEquatable"

        #region Internal Methods

        /// <summary>
        /// The JSON text is fixed once stored; any attempt to change it throws.
        /// </summary>
        internal sealed override void ModifyValue(ValueType type, object? value)
            => throw new InvalidOperationException("Cannot modify a value that contains JSON.");

        /// <summary>
        /// The value type cannot change either, because the content must stay JSON.
        /// </summary>
        internal sealed override void ChangeType(ValueType type, bool throwOnError)
            => throw new InvalidOperationException("Cannot change the type of a value that contains JSON.");

        #endregion Internal Methods

        #region Public Methods

        /// <summary>
        /// Parses the string representation of this instance into a <see cref="Value"/>.
        /// </summary>
        /// <returns>The object representation of the string representation of this instance.</returns>
        public sealed override Value ToValue()
            => ToString().FromJson();

        #endregion Public Methods

        #region Public Methods: Overrides From "System.Object"

        /// <summary>
        /// Detects whether the specified value is equal to the current object.
        /// </summary>
        /// <param name="obj">The value to compare with the current object.</param>
        /// <returns><c>true</c> if the specified value is equal to the current object; otherwise, <c>false</c>.</returns>
        public override bool Equals(object? obj)
            => Equals(obj as JsonValue);

        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
            => Internals.Functions.HashCodeHelper.Default.GenerateShallow(base.GetHashCode(), typeof(JsonValue));

        /// <summary>
        /// Returns the JSON string contained by this value.
        /// </summary>
        /// <returns>The JSON string contained by this value.</returns>
        public override string ToString()
            => GetString();

        #endregion Public Methods: Overrides From "System.Object"
    }
}
