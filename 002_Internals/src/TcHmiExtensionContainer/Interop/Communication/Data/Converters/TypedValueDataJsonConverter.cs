/*
 * Converts a TypedValueData to and from a JSON object of the form {"type": name, "value":
 * payload}. The outer converter only forwards: Serialize calls WritePair and CreateFromObject
 * calls ReadPair on a private JsonPairReader. That reader turns the type string into a Type
 * through IClientJsonSerializer.LoadType. It then has the same client serializer read or write the
 * payload for that type, so the type key decides how the value is interpreted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TcHmiExtensionContainer.Interop.Communication.Json;
using Internals.Json;
using Internals.Json.Newtonsoft;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Data.Converters
{
    internal sealed class TypedValueDataJsonConverter : DirectJsonCreator<TypedValueData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TypedValueDataJsonPairReader _pairReader;

        /// <summary>
        /// typeConverter may be null. It is passed on to each TypedValueData built while reading
        /// and decides the type name stored there.
        /// </summary>
        public TypedValueDataJsonConverter(IClientJsonSerializer clientSerializer, Converter<Type, string>? typeConverter)
            : base(JsonType.Object)
        {
            _pairReader = new TypedValueDataJsonPairReader(clientSerializer, typeConverter);
        }

        protected override void Serialize(JsonWriter writer, TypedValueData value, JsonSerializer serializer)
        {
            _pairReader.WritePair(writer, value, serializer);
        }

        protected override TypedValueData CreateFromObject(JsonReader reader, JsonSerializer serializer)
        {
            return _pairReader.ReadPair(reader, serializer);
        }

        private sealed class TypedValueDataJsonPairReader : JsonPairReader<Type, TypedValueData>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const string PropertyNameType = "type";

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const string PropertyNameValue = "value";

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IClientJsonSerializer _clientSerializer;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Converter<Type, string>? _typeConverter;

            public TypedValueDataJsonPairReader(IClientJsonSerializer clientSerializer, Converter<Type, string>? typeConverter)
                : base(PropertyNameType, PropertyNameValue, default)
            {
                _clientSerializer = clientSerializer ?? throw new ArgumentNullException(nameof(clientSerializer));
                _typeConverter = typeConverter;
            }

            /// <summary>
            /// Types are compared with ==, so two entries match only when they refer to the same
            /// Type.
            /// </summary>
            protected override bool Equals(Type x, Type y)
            {
                return x == y;
            }

            /// <summary>
            /// The type key must hold a JSON string. A number, null or any other token throws
            /// JsonDeserializationException, and the message names the token found.
            /// </summary>
            protected override Type ReadType(JsonReader reader)
            {
                var tokenType = reader.TokenType;

                if (tokenType is not JsonToken.String)
                {
                    var message = "Deserializing JSON failed because of an unexpected JSON token where a string was expected: " + tokenType;
                    throw new JsonDeserializationException(message, reader);
                }

                return _clientSerializer.LoadType(reader.GetString());
            }

            protected override TypedValueData ReadValue(JsonReader reader, JsonSerializer serializer, Type type)
            {
                // validate is false, so the value produced by the client serializer is not checked
                // against type again.
                return new TypedValueData(_clientSerializer.Deserialize(reader, serializer, type), type, _typeConverter, false);
            }

            /// <summary>
            /// Writes the already-converted type name from TypedValueData.Type, not a Type object,
            /// and passes that same string to the client serializer for the value.
            /// </summary>
            public void WritePair(JsonWriter writer, TypedValueData value, JsonSerializer serializer)
            {
                var type = value.Type;
                writer.Write(PropertyNameType, type);
                writer.WritePropertyName(PropertyNameValue);
                _clientSerializer.Serialize(writer, value.Value, serializer, type);
            }
        }
    }
}
