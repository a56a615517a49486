/*
 * Reads a JSON object holding two properties, one naming a type and one carrying a value whose
 * meaning depends on that type, in either order. ReadPair walks the object's tokens and uses
 * IsType and IsValue to tell the properties apart. It reads the type through ReadType and calls
 * ReadValue once both are known. If the value comes before the type, a copy of the reader is kept
 * on the value while the original skips it, so the value can be read afterwards with the right
 * type.
 */
using System.Text.Json;

namespace Internals.Json.System
{
    internal abstract class JsonPairReader<TType, TValue> : JsonPairReader<TType>
    {
        protected JsonPairReader(string propertyNameType, string propertyNameValue, TType defaultType) : base(propertyNameType, propertyNameValue, defaultType) {}
        protected abstract TType ReadType(ref Utf8JsonReader reader);
        protected abstract TValue ReadValue(ref Utf8JsonReader reader, JsonSerializerOptions options, TType type);

        /// <summary>
        /// Expects the reader on the object's StartObject and returns what ReadValue produced; the
        /// closing EndObject ends the outer loop.
        /// </summary>
        public TValue? ReadPair(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            var previousTokenType = JsonTokenType.None;
            var value = default(TValue?);

            do
            {
                var currentTokenType = reader.TokenType;

                switch (currentTokenType)
                {
                    case JsonTokenType.StartObject:
                        {
                            // Only a single object is accepted; a StartObject after any earlier
                            // token is an error.
                            if (previousTokenType != JsonTokenType.None)
                            {
                                throw new JsonException(ErrorMessageUnexpectedTokenStartObject);
                            }

                            string? propertyName = null;
                            var defaultType = DefaultType;
                            var type = defaultType;
                            // readerValueRef refers to whichever reader ReadValue will use: the
                            // saved copy in readerValue, or the live reader itself when the type
                            // came first.
                            var readerValue = default(Utf8JsonReader);
                            ref var readerValueRef = ref readerValue;
                            var requestedType = false;
                            var requestedValue = false;

                            // Passes alternate between a property name and that property's value.
                            // An object that ends before both are seen fails on the name check.
                            // The loop stops once both are seen, so a third property reaches the
                            // outer switch and is rejected as an unexpected token.
                            do
                            {
                                if (!reader.Read())
                                {
                                    throw new JsonException(ErrorMessageCannotReadNextToken);
                                }

                                if (propertyName == null)
                                {
                                    var currentTokenType2 = reader.TokenType;

                                    if (currentTokenType2 != JsonTokenType.PropertyName)
                                    {
                                        throw new JsonException(ErrorMessageUnexpectedTokenPropertyName + currentTokenType2);
                                    }

                                    // ReSharper disable once AssignNullToNotNullAttribute
                                    propertyName = reader.GetString();

                                    continue;
                                }

                                if (IsType(propertyName))
                                {
                                    type = ReadType(ref reader);

                                    // The default type stands for "no type given", so a type
                                    // property that reads as the default is rejected.
                                    if (Equals(type, defaultType))
                                    {
                                        throw new JsonException(ErrorMessageInvalidType);
                                    }

                                    requestedType = true;
                                }
                                else if (IsValue(propertyName))
                                {
                                    if (requestedType)
                                    {
                                        // Type already known: the value is read straight from the
                                        // live reader, which ReadValue advances past it.
                                        readerValueRef = ref reader;
                                    }
                                    else
                                    {
                                        // Type not yet known: Utf8JsonReader is a struct, so this
                                        // stores a snapshot positioned on the value. Skip then
                                        // moves the live reader to the value's last token, and
                                        // ReadValue later reads from the snapshot.
                                        readerValueRef = reader;
                                        reader.Skip();
                                    }

                                    requestedValue = true;
                                }
                                else
                                {
                                    throw new JsonException(ErrorMessageUnexpectedProperty + propertyName);
                                }

                                // Cleared so the next pass expects a property name again.
                                propertyName = null;
                            }
                            while (!requestedType || !requestedValue);

                            value = ReadValue(ref readerValueRef, options, type);

                            break;
                        }

                    case JsonTokenType.EndObject:
                        {
                            // The closing token is accepted only right after the pair has been
                            // read.
                            if (previousTokenType != JsonTokenType.StartObject)
                            {
                                throw new JsonException(ErrorMessageUnexpectedTokenEndObject);
                            }

                            break;
                        }

                    default:
                        {
                            throw new JsonException(ErrorMessageUnexpectedToken + currentTokenType);
                        }
                }

                previousTokenType = currentTokenType;
            }
            while (previousTokenType != JsonTokenType.EndObject && reader.Read());

            return value;
        }
    }
}
