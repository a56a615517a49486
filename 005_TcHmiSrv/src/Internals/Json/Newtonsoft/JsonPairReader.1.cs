/*
 * Reads a JSON object that holds exactly a type property and a value property, in either order,
 * and turns it into a TValue. ReadPair walks the tokens, calls ReadType on the type's value token,
 * and hands the value to ReadValue along with that type. When the value comes before the type,
 * CreateReader buffers it so the main reader can go on to the type.
 */
using System;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft
{
    internal abstract class JsonPairReader<TType, TValue> : Internals.Json.JsonPairReader<TType>
    {
        protected JsonPairReader(string propertyNameType,
                                 string propertyNameValue,
                                 TType defaultType)
            : base(propertyNameType, propertyNameValue, defaultType)
        { }

        /// <summary>
        /// Expects the reader on the object's StartObject token and leaves it on the matching
        /// EndObject. Both orders of the two configured names are accepted. An extra property, a
        /// missing one, or a second start token throws JsonDeserializationException carrying the
        /// reader's position.
        /// </summary>
        public TValue ReadPair(JsonReader reader,
                               JsonSerializer serializer)
        {
            _ = reader ?? throw new ArgumentNullException(nameof(reader));

            var tokenTypePrevious = JsonToken.None;
            var value = default(TValue);

            do
            {
                var tokenType = reader.TokenType;
                switch (tokenType)
                {
                    case JsonToken.StartObject:
                        {
                            if (tokenTypePrevious != JsonToken.None)
                            {
                                throw new JsonDeserializationException(ErrorMessageUnexpectedTokenStartObject, reader);
                            }

                            // While propertyName is null, the next token must be a property name;
                            // otherwise the current token is that property's value.
                            string propertyName = null;
                            var typeExpected = DefaultType;
                            var type = typeExpected;
                            var readerValue = default(JsonReader);
                            bool isTypeSet = false;

                            // read property name and value
                            do
                            {
                                if (!reader.Read())
                                {
                                    throw new JsonDeserializationException(ErrorMessageCannotReadNextToken, reader);
                                }

                                if (propertyName is null)
                                {
                                    JsonToken tokenTypeProperty;
                                    switch ((tokenTypeProperty = reader.TokenType))
                                    {
                                        case JsonToken.PropertyName:
                                            propertyName = reader.GetString();
                                            break;
                                        default:
                                            throw new JsonDeserializationException(string.Concat(ErrorMessageUnexpectedTokenPropertyName, tokenTypeProperty), reader);
                                    }
                                }
                                else
                                {
                                    if (IsType(propertyName))
                                    {
                                        type = ReadType(reader);
                                        // A type equal to DefaultType is rejected, so the type
                                        // property must name a type other than the default.
                                        if (Equals(type, typeExpected))
                                        {
                                            throw new JsonDeserializationException(ErrorMessageInvalidType, reader);
                                        }

                                        isTypeSet = true;
                                    }
                                    else if (IsValue(propertyName))
                                    {
                                        // If the type is already known, the reader stays on the
                                        // value for ReadValue to consume and the loop ends.
                                        // Otherwise the value is buffered into a separate reader,
                                        // which also moves the main reader past it. A repeated
                                        // value property before the type replaces the earlier
                                        // buffer.
                                        readerValue = isTypeSet ? reader : reader.CreateReader();
                                    }
                                    else
                                    {
                                        throw new JsonDeserializationException(ErrorMessageUnexpectedProperty + propertyName, reader);
                                    }

                                    // Resetting makes the next token be read as a property name
                                    // again.
                                    propertyName = null;
                                }
                            }
                            while (!isTypeSet || readerValue is null);

                            // After ReadValue, the next outer Read must land on EndObject; any
                            // other token throws in the default case.
                            value = ReadValue(readerValue, serializer, type);
                        }
                        break;
                    case JsonToken.EndObject:
                        if (tokenTypePrevious != JsonToken.StartObject)
                        {
                            throw new JsonDeserializationException(ErrorMessageUnexpectedTokenEndObject, reader);
                        }
                        break;
                    default:
                        throw new JsonDeserializationException(string.Concat(ErrorMessageUnexpectedToken, tokenType), reader);
                }

                // The remembered token lets EndObject be accepted only right after the handled
                // StartObject. The loop condition stops before reading past EndObject.
                tokenTypePrevious = tokenType;
            }
            while ((tokenTypePrevious is JsonToken.EndObject) is false && reader.Read());

            return value;
        }

        protected abstract TType ReadType(JsonReader reader);
        protected abstract TValue ReadValue(JsonReader reader, JsonSerializer serializer, TType type);
    }
}
