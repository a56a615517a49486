/*
 * Holds the shared setup for readers of a two-property JSON object, where one property names a
 * type and the other carries a value. The constructor fixes both property names and a default
 * type. IsType and IsValue match an incoming property name against those names with exact ordinal
 * comparison. A derived reader uses Equals and DefaultType to judge the type it reads, and the
 * message constants give derived readers common error texts.
 */
using System;
using System.Diagnostics;
using System.Text.Json;

// ReSharper disable once CheckNamespace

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
        /// Compares two type values; the derived pair reader uses it to reject a read type equal to
        /// DefaultType.
        /// </summary>
        protected abstract bool Equals(TType x, TType y);

        /// <summary>
        /// Null and empty names both raise ArgumentNullException. defaultType is stored as given,
        /// without any check.
        /// </summary>
        protected JsonPairReader(string propertyNameType, string propertyNameValue, TType defaultType)
        {
            if (string.IsNullOrEmpty(propertyNameType))
                throw new ArgumentNullException(nameof(propertyNameType));

            if (string.IsNullOrEmpty(propertyNameValue))
                throw new ArgumentNullException(nameof(propertyNameValue));

            _propertyNameType = propertyNameType;
            _propertyNameValue = propertyNameValue;
            DefaultType = defaultType;
        }

        protected TType DefaultType { get; }

        protected bool IsType(string propertyName)
        {
            // Ordinal comparison is case-sensitive, so a property spelled with different letter
            // case does not match.
            return string.Equals(propertyName, _propertyNameType, StringComparison.Ordinal);
        }

        protected bool IsValue(string propertyName)
        {
            return string.Equals(propertyName, _propertyNameValue, StringComparison.Ordinal);
        }
    }
}
