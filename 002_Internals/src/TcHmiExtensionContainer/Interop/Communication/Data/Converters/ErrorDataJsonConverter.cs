/*
 * Converts an ErrorData, which can hold nested ErrorData entries, to and from a JSON object.
 * Serialize always writes the numeric code and adds message, reason, domain and position only when
 * they are non-empty. It writes errors only when that collection is non-null. The errors array is
 * read and written by a private collection converter that wraps this same instance, so nesting of
 * any depth recurses back through these overrides. Reading is split by token kind: the errors
 * array, the code number and the four string keys each have their own override. One shared
 * instance is exposed through Converter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Data.Converters
{
    internal sealed class ErrorDataJsonConverter : ConstrainedDirectJsonConverter<ErrorData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameCode = "code";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameMessage = "message";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameReason = "reason";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNamePosition = "position";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameErrors = "errors";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ErrorDataCollectionJsonConverter _errorDataCollectionConverter;

        /// <summary>
        /// Private, so Converter is the only instance. Passing this to the collection converter
        /// inside the constructor is what lets each nested error reuse these same rules.
        /// </summary>
        private ErrorDataJsonConverter()
            : base(JsonType.Object)
        {
            _errorDataCollectionConverter = new ErrorDataCollectionJsonConverter(this);
        }

        public static ErrorDataJsonConverter Converter { get; } = new ErrorDataJsonConverter();

        /// <summary>
        /// Only code is named in this set. The optional keys are absent from it.
        /// </summary>
        protected override HashSet<string> PropertyNames => [PropertyNameCode];

        protected override void Serialize(JsonWriter writer, ErrorData value, JsonSerializer serializer)
        {
            writer.Write(PropertyNameCode, value._code);
            var message = value._message;

            // Null and empty strings are treated alike and produce no key. An empty message that
            // was read in therefore comes back out as no message at all; the same holds for
            // reason, domain and position.
            if (!string.IsNullOrEmpty(message))
            {
                writer.Write(PropertyNameMessage, message);
            }

            var reason = value._reason;

            if (!string.IsNullOrEmpty(reason))
            {
                writer.Write(PropertyNameReason, reason);
            }

            var domain = value._domain;

            if (!string.IsNullOrEmpty(domain))
            {
                writer.Write(PropertyNameDomain, domain);
            }

            var position = value._position;

            if (!string.IsNullOrEmpty(position))
            {
                writer.Write(PropertyNamePosition, position);
            }

            var errors = value._errors;

            // Only null suppresses the key. An empty collection is still written under errors.
            if (errors is not null)
            {
                writer.WritePropertyName(PropertyNameErrors);
                _errorDataCollectionConverter.WriteJsonGeneric(writer, errors, serializer);
            }
        }

        /// <summary>
        /// Array-valued keys land here. The errors array is read through the collection converter,
        /// and each item goes back into this converter.
        /// </summary>
        protected override bool DeserializeArray(ref ErrorData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer)
        {
            if (propertyName == PropertyNameErrors)
            {
                existingValue._errors = _errorDataCollectionConverter.ReadJsonGeneric(reader, serializer);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for a code outside the Int32 range, for example
        /// 2147483648. A fractional code is rounded.
        /// </summary>
        protected override bool DeserializeNumber(ref ErrorData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            if (propertyName == PropertyNameCode)
            {
                existingValue._code = Convert.ToInt32(value);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Values are stored as given, including empty strings, even though Serialize later leaves
        /// empty ones out.
        /// </summary>
        protected override bool DeserializeString(ref ErrorData existingValue, string propertyName, string value)
        {
            switch (propertyName)
            {
                case PropertyNameMessage:
                    existingValue._message = value;
                    break;
                case PropertyNameReason:
                    existingValue._reason = value;
                    break;
                case PropertyNameDomain:
                    existingValue._domain = value;
                    break;
                case PropertyNamePosition:
                    existingValue._position = value;
                    break;
                default:
                    return false;
            }

            return true;
        }

        private sealed class ErrorDataCollectionJsonConverter : DirectCollectionJsonConverter<ErrorData>
        {
            public ErrorDataCollectionJsonConverter(DirectJsonConverter<ErrorData> converter)
                : base(converter)
            {
                // NOTE:
                // Nothing to do.
            }
        }
    }
}
