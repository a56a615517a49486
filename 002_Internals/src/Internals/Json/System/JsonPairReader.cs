/*
 * Reads one JSON object that holds exactly a type property and a value property, in either order,
 * and returns the value read according to that type. ReadPair walks the property names and hands
 * the type property to ReadType. If the type came first, the value is read straight from the live
 * reader. If the value came first, a copy of the reader is parked on it, the original skips past
 * it, and the copy is read once the type is known. Any other property name, a missing property, or
 * a type equal to DefaultType raises a JsonException.
 */
using System.Text.Json;

// ReSharper disable once CheckNamespace

namespace Internals.Json.System
{
    internal abstract class JsonPairReader<TType, TValue> : Json.JsonPairReader<TType>
    {
        /// <summary>
        /// Called with the reader on the type property's value; it must leave the reader on that
        /// value's last token, because the next Read expects the following property name.
        /// </summary>
        protected abstract TType ReadType(ref Utf8JsonReader reader);

        /// <summary>
        /// Called once both properties are known, with either the live reader or the parked copy on
        /// the value's first token.
        /// </summary>
        protected abstract TValue ReadValue(ref Utf8JsonReader reader, JsonSerializerOptions options, TType type);

        protected JsonPairReader(string propertyNameType, string propertyNameValue, TType defaultType) : base(propertyNameType, propertyNameValue, defaultType)
        {
        }

        /// <summary>
        /// Expects the reader on the object's start token. The outer loop allows only that one
        /// StartObject followed by its EndObject, and it returns without reading past the end
        /// token.
        /// </summary>
        public TValue ReadPair(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            var previous = JsonTokenType.None;
            TValue value = default(TValue);

            do {
                var current = reader.TokenType;

                switch (current) {
                    case JsonTokenType.StartObject: {
                            if (previous != JsonTokenType.None)
                                throw new JsonException(ErrorMessageUnexpectedTokenStartObject);

                            string propertyName = null;

                            // type keeps DefaultType for the comparison, and currentType receives
                            // whatever ReadType returns.
                            var type = DefaultType;
                            var currentType = type;

                            // valueReader is storage for a parked copy, and currentReader is a ref
                            // that points either at it or, once the type is known, at reader
                            // itself.
                            var valueReader = default(Utf8JsonReader);
                            ref var currentReader = ref valueReader;
                            var valueDeserialized = false;
                            var typeDeserialized = false;

                            do {
                                // Each pass reads one token: a property name when propertyName is
                                // null, otherwise that property's value.
                                if (!reader.Read())
                                    throw new JsonException(ErrorMessageCannotReadNextToken);

                                if (propertyName == null) {
                                    var jsonTokenType = reader.TokenType;

                                    if (jsonTokenType != JsonTokenType.PropertyName)
                                        throw new JsonException($"{ErrorMessageUnexpectedTokenPropertyName}{jsonTokenType}");

                                    propertyName = reader.GetString();
                                }
                                else {
                                    if (IsType(propertyName)) {
                                        currentType = ReadType(ref reader);

                                        // A read type equal to DefaultType is rejected as invalid.
                                        if (Equals(currentType, type))
                                            throw new JsonException(ErrorMessageInvalidType);

                                        typeDeserialized = true;
                                    }
                                    else if (IsValue(propertyName)) {
                                        // The type is already known, so the live reader is aliased
                                        // and ReadValue consumes the value in place.
                                        if (typeDeserialized)
                                            currentReader = ref reader;
                                        else {
                                            // The type is not known yet, so the reader is copied
                                            // into valueReader through the ref and the original
                                            // skips past the value. The next token is then the
                                            // following property name, and the copy waits at the
                                            // value's start for ReadValue.
                                            currentReader = reader;

                                            reader.Skip();
                                        }

                                        valueDeserialized = true;
                                    }
                                    else
                                        throw new JsonException($"{ErrorMessageUnexpectedProperty}{propertyName}");

                                    // Clearing the name makes the next pass expect a property name
                                    // again.
                                    propertyName = null;
                                }
                            } while (!(typeDeserialized && valueDeserialized));

                            value = ReadValue(ref currentReader, options, currentType);
                        }

                        break;

                    case JsonTokenType.EndObject:
                        if (previous != JsonTokenType.StartObject)
                            throw new JsonException(ErrorMessageUnexpectedTokenEndObject);

                        break;

                    default:
                        throw new JsonException($"{ErrorMessageUnexpectedToken}{current}");
                }

                previous = current;
            } while (previous != JsonTokenType.EndObject && reader.Read());

            return value;
        }
    }
}
