/*
 * Converts a ResponseData to and from one flat JSON object that merges the request's keys with an
 * optional error. Writing starts with the request's id, context and command through
 * RequestDataJsonConverter.SerializeRequest, then adds error when present. Reading offers each
 * object or number key to the request converter first, which fills the embedded _request in place
 * by reference; only the keys it declines are checked here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Data.Converters
{
    internal sealed class ResponseDataJsonConverter : ConstrainedDirectJsonConverter<ResponseData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameId = "id";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameError = "error";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ErrorDataJsonConverter _errorDataConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly RequestDataJsonConverter _requestDataConverter;

        public ResponseDataJsonConverter(RequestDataJsonConverter requestDataConverter, ErrorDataJsonConverter errorDataConverter)
            : base(JsonType.Object)
        {
            _requestDataConverter = requestDataConverter ?? throw new ArgumentNullException(nameof(requestDataConverter));
            _errorDataConverter = errorDataConverter ?? throw new ArgumentNullException(nameof(errorDataConverter));
        }

        /// <summary>
        /// Only id is named in this set; it is the one key the embedded request always writes.
        /// </summary>
        protected override HashSet<string> PropertyNames => [PropertyNameId];

        protected override void Serialize(JsonWriter writer, ResponseData value, JsonSerializer serializer)
        {
            // No separate request key is written. The request's fields sit directly beside error
            // in the same object.
            _requestDataConverter.SerializeRequest(writer, value._request, serializer);
            var error = value._error;

            if (error.HasValue)
            {
                writer.WritePropertyName(PropertyNameError);
                _errorDataConverter.WriteJsonGeneric(writer, error.GetValueOrDefault(), serializer);
            }
        }

        protected override bool DeserializeObject(ref ResponseData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            // A true result means the request converter handled the key, such as context or
            // command. Error is checked only after the request converter declines.
            var idPresent = _requestDataConverter.DeserializeRequest(ref existingValue._request, propertyName, reader, serializer, ref validator);

            if (idPresent)
            {
                return true;
            }

            if (propertyName == PropertyNameError)
            {
                existingValue._error = _errorDataConverter.ReadJsonGeneric(reader, serializer);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every numeric key, including id, is left to the request converter, because this object
        /// has no numeric keys of its own.
        /// </summary>
        protected override bool DeserializeNumber(ref ResponseData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            return _requestDataConverter.DeserializeConvertible(ref existingValue._request, propertyName, value, ref validator);
        }
    }
}
