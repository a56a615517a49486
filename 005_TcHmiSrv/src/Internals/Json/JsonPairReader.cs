/*
 * Holds what a reader of a two-property JSON pair needs: the name of the property carrying a type,
 * the name of the property carrying the value, a default type, and shared error messages. Derived
 * readers match incoming property names with IsType and IsValue. They supply type equality through
 * the abstract Equals because TType is unconstrained.
 */
using System;
using System.Diagnostics;


namespace Internals.Json
{
    internal abstract class JsonPairReader<TType>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageCannotReadNextToken = "Deserializing JSON failed because the next JSON token cannot be read from the input source.";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageInvalidType = "Deserializing JSON failed because the type is invalid.";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageUnexpectedProperty = "Deserializing JSON failed because of an unexpected property: ";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageUnexpectedToken = "Deserializing JSON failed because of an unexpected JSON token: ";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageUnexpectedTokenEndObject = "Deserializing JSON failed because of an unexpected JSON object end token.";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageUnexpectedTokenPropertyName = "Deserializing JSON failed because of an unexpected JSON token where a property name was expected: ";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected const string ErrorMessageUnexpectedTokenStartObject = "Deserializing JSON failed because of an unexpected JSON object start token.";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _propertyNameType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _propertyNameValue;

        /// <summary>
        /// Both names must be non-null and non-empty; an empty name also throws
        /// ArgumentNullException.
        /// </summary>
        protected JsonPairReader(string propertyNameType,
                                 string propertyNameValue,
                                 TType defaultType)
        {
            if (propertyNameType is null || propertyNameType.Length == 0)
            {
                throw new ArgumentNullException(nameof(propertyNameType));
            }
            if (propertyNameValue is null || propertyNameValue.Length == 0)
            {
                throw new ArgumentNullException(nameof(propertyNameValue));
            }

            _propertyNameType = propertyNameType;
            _propertyNameValue = propertyNameValue;

            DefaultType = defaultType;
        }

        /// <summary>
        /// The type a read starts from before any type property has been seen.
        /// </summary>
        protected TType DefaultType { get; }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so a name that differs only in letter case
        /// is not treated as the type property.
        /// </summary>
        protected bool IsType(string propertyName)
        {
            return string.Equals(propertyName, _propertyNameType, StringComparison.Ordinal);
        }

        protected bool IsValue(string propertyName)
        {
            return string.Equals(propertyName, _propertyNameValue, StringComparison.Ordinal);
        }

        /// <summary>
        /// Lets derived readers decide when two type values count as equal; the pair reader uses it
        /// to compare the type it read with DefaultType.
        /// </summary>
        protected abstract bool Equals(TType x, TType y);
    }
}
