/*
 * Converts a RequestData to and from a JSON object with a numeric id and optional context and
 * command objects, delegating those two objects to the converters passed in. Besides the usual
 * overrides, it exposes three public methods that forward to its protected Serialize,
 * DeserializeObject and DeserializeNumber. ResponseDataJsonConverter uses them to write and read
 * the request keys inside its own JSON object instead of a nested one. Reading routes
 * object-valued keys to context or command, and reads the numeric id as a UInt32.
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
    internal sealed class RequestDataJsonConverter : ConstrainedDirectJsonConverter<RequestData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameId = "id";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameContext = "context";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameCommand = "command";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CommandDataJsonConverter _commandDataConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ContextDataJsonConverter _contextDataConverter;

        /// <summary>
        /// Both converters are required. A null for either throws ArgumentNullException, and
        /// context is checked first.
        /// </summary>
        public RequestDataJsonConverter(ContextDataJsonConverter contextDataConverter, CommandDataJsonConverter commandDataConverter)
            : base(JsonType.Object)
        {
            _contextDataConverter = contextDataConverter ?? throw new ArgumentNullException(nameof(contextDataConverter));
            _commandDataConverter = commandDataConverter ?? throw new ArgumentNullException(nameof(commandDataConverter));
        }

        /// <summary>
        /// Only id and command are named in this set; context is left out of it.
        /// </summary>
        protected override HashSet<string> PropertyNames => [PropertyNameId, PropertyNameCommand];

        protected override void Serialize(JsonWriter writer, RequestData value, JsonSerializer serializer)
        {
            // The id is written on every call, even when it is zero.
            writer.Write(PropertyNameId, value._id);
            var context = value._context;

            // Context and command are nullable, and each key is written only when it holds a
            // value. A request with neither serializes to just its id.
            if (context.HasValue)
            {
                writer.WritePropertyName(PropertyNameContext);
                _contextDataConverter.WriteJsonGeneric(writer, context.GetValueOrDefault(), serializer);
            }

            var command = value._command;

            if (command.HasValue)
            {
                writer.WritePropertyName(PropertyNameCommand);
                _commandDataConverter.WriteJsonGeneric(writer, command.GetValueOrDefault(), serializer);
            }
        }

        /// <summary>
        /// A true result means this converter consumed the key. Callers that share the same JSON
        /// object rely on a false result to try their own keys next.
        /// </summary>
        protected override bool DeserializeObject(ref RequestData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            switch (propertyName)
            {
                case PropertyNameContext:
                    existingValue._context = _contextDataConverter.ReadJsonGeneric(reader, serializer);
                    break;
                case PropertyNameCommand:
                    existingValue._command = _commandDataConverter.ReadJsonGeneric(reader, serializer);
                    break;
                default:
                    return false;
            }

            return true;
        }

        protected override bool DeserializeNumber(ref RequestData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            if (propertyName == PropertyNameId)
            {
                // Convert.ToUInt32 throws OverflowException for a negative id or one above
                // 4294967295 instead of wrapping it.
                existingValue._id = Convert.ToUInt32(value);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes only property names and values, without opening or closing an object, so the
        /// writer must already be inside an open object.
        /// </summary>
        public void SerializeRequest(JsonWriter writer, RequestData value, JsonSerializer serializer)
        {
            Serialize(writer, value, serializer);
        }

        /// <summary>
        /// Forwards to DeserializeObject with the same ref, so the caller's field, such as a
        /// response's embedded request, is filled in place.
        /// </summary>
        public bool DeserializeRequest(ref RequestData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            return DeserializeObject(ref existingValue, propertyName, reader, serializer, ref validator);
        }

        /// <summary>
        /// Forwards to DeserializeNumber. Only id is recognised; any other numeric key returns
        /// false.
        /// </summary>
        public bool DeserializeConvertible(ref RequestData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            return DeserializeNumber(ref existingValue, propertyName, value, ref validator);
        }
    }
}
