/*
 * Reads a JSON object with a type property and a value property, in either order, and returns what
 * the subclass builds from them. ReadPair starts on the object's StartObject and ends on its
 * EndObject, reading the type through ReadType before passing the value to ReadValue.
 */
using System;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Internals.Json.Newtonsoft;

internal abstract class JsonPairReader<TType, TValue> : Json.JsonPairReader<TType>
{
    protected JsonPairReader(string propertyNameType, string propertyNameValue, TType defaultType)
        : base(propertyNameType, propertyNameValue, defaultType)
    {
    }

    /// <summary>
    /// A result equal to DefaultType is rejected, so the type property cannot be left out or set to
    /// the default.
    /// </summary>
    protected abstract TType ReadType(JsonReader reader);

    /// <summary>
    /// Gets the live reader already on the value token when the type came first, or otherwise a
    /// JToken reader over the buffered value that still sits before its first token.
    /// </summary>
    protected abstract TValue ReadValue(JsonReader reader, JsonSerializer serializer, TType type);

    public TValue ReadPair(JsonReader reader, JsonSerializer serializer)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        // Tracks the previous outer token, so StartObject is accepted only first and EndObject
        // only right after it.
        var startTokenType = JsonToken.None;
        var value = default(TValue?);
        do
        {
            var tokenType = reader.TokenType;
            switch (tokenType)
            {
                case JsonToken.StartObject:
                    if (startTokenType != JsonToken.None)
                        throw new JsonDeserializationException(ErrorMessageUnexpectedTokenStartObject, reader);

                    string propertyName = null;
                    var defaultType = DefaultType;
                    var type = defaultType;
                    JsonReader valueReader = null;
                    bool isValueRead = false;
                    do
                    {
                        if (!reader.Read())
                            throw new JsonDeserializationException(ErrorMessageCannotReadNextToken, reader);

                        if (propertyName == null)
                        {
                            var objectTokenType = reader.TokenType;
                            // For {"value": 1} with no type, the next token is EndObject and this
                            // check throws.
                            if (objectTokenType != JsonToken.PropertyName)
                                throw new JsonDeserializationException(
                                    ErrorMessageUnexpectedTokenPropertyName + objectTokenType, reader);

                            propertyName = reader.GetString();
                        }
                        else
                        {
                            // Once the type is known the value is left on the live reader; before
                            // that CreateReader buffers it, moving the reader past it so the next
                            // property name can be read.
                            if (IsType(propertyName))
                            {
                                type = ReadType(reader);
                                if (Equals(type, defaultType))
                                    throw new JsonDeserializationException(ErrorMessageInvalidType, reader);

                                isValueRead = true;
                            }
                            else if (IsValue(propertyName))
                                valueReader = isValueRead ? reader : reader.CreateReader();
                            else
                                throw new JsonDeserializationException(
                                    ErrorMessageUnexpectedProperty + propertyName, reader);

                            propertyName = null;
                        }
                    } while (!isValueRead || valueReader == null);

                    value = ReadValue(valueReader, serializer, type);
                    break;

                case JsonToken.EndObject:
                    if (startTokenType != JsonToken.StartObject)
                        throw new JsonDeserializationException(ErrorMessageUnexpectedTokenEndObject, reader);

                    break;

                default:
                    throw new JsonDeserializationException(ErrorMessageUnexpectedToken + tokenType, reader);
            }

            // After ReadValue the next Read must reach EndObject; any extra property hits the
            // default case and throws.
            startTokenType = tokenType;
        } while (startTokenType != JsonToken.EndObject && reader.Read());

        return value!;
    }
}
