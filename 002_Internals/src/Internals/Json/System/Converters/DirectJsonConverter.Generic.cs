/*
 * Implements a System.Text.Json converter that walks the reader's tokens itself and hands each one
 * to a virtual Deserialize hook; on writing it can wrap Serialize in object or array brackets.
 * Read runs in one of two modes chosen at construction. In create mode the first value token
 * builds the whole result and Read returns at once. Otherwise an ExistingValue is filled property
 * by property or element by element until the matching end token. Validator and PropertyNames are
 * fetched once at the start of Read and checked after the loop, so a validation message or an
 * unread required property fails the read. Any non-JSON exception from a hook is rewrapped as a
 * JsonException naming the property or the target type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Internals.Synchronization.Properties;

// ReSharper disable once CheckNamespace

namespace Internals.Json.System.Converters
{
    /// <summary>
    /// TRead is the type produced by reading and TWrite the type accepted for writing; because
    /// TRead derives from TWrite, a read value can always be written back.
    /// </summary>
    internal abstract class DirectJsonConverter<TRead, TWrite> : JsonConverter<TRead>, IDirectJsonConverter, IDirectJsonConverterReader<TRead> where TRead : TWrite
    {
        /// <summary>
        /// True selects create mode: the first value token becomes the result through a hook, and
        /// ExistingValue is never read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _create;
        /// <summary>
        /// _useArrays and _useObjects decide which brackets WriteJsonGeneric puts around Serialize;
        /// at most one of them is true, and both are false for simple types.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _useArrays;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _useObjects;

        /// <summary>
        /// Writes the body of a non-null value; when object or array wrapping is on, the brackets
        /// are already open and must not be written again here.
        /// </summary>
        protected abstract void Serialize(Utf8JsonWriter writer, TWrite value, JsonSerializerOptions options);

        /// <summary>
        /// JsonType.None is rejected. The Simple flag takes precedence, and apart from it only a
        /// value equal to exactly Object or exactly Array turns on the matching wrapping; any other
        /// value writes the body unwrapped.
        /// </summary>
        internal DirectJsonConverter(JsonType jsonType, bool create = false)
        {
            if (jsonType == JsonType.None)
                throw new ArgumentException($"JSON type cannot be '{jsonType}'.", nameof (jsonType));

            if (jsonType.HasFlag(JsonType.Simple)) {
                _useObjects = false;
                _useArrays = false;
            }
            else {
                _useObjects = jsonType == JsonType.Object;
                _useArrays = jsonType == JsonType.Array;
            }

            _create = create;
        }

        /// <summary>
        /// The target filled in fill mode; the default is default(TRead), so for a reference type
        /// the hooks receive null unless a subclass overrides this.
        /// </summary>
        protected virtual TRead ExistingValue => default;

        /// <summary>
        /// An optional validator passed by ref to the object and number hooks; a non-empty Message
        /// after the loop becomes a JsonException.
        /// </summary>
        protected virtual IDirectJsonValidator Validator => null;

        /// <summary>
        /// Optional set of required property names. Read removes names from the very set returned
        /// here, so a getter that returns one shared instance would lose names after the first
        /// read. Any name left at the end fails the read.
        /// </summary>
        protected virtual HashSet<string> PropertyNames => null;

        /// <summary>
        /// Non-generic entry points for callers that only hold an IDirectJsonConverter; in
        /// WriteJson, a value that is not a TWrite fails the cast.
        /// </summary>
        public object ReadJson(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            return ReadJsonGeneric(ref reader, options);
        }

        public void WriteJson(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            WriteJsonGeneric(writer, (TWrite) value, options);
        }

        /// <summary>
        /// Calls Read directly rather than going through JsonSerializer, so the reader must already
        /// be on the value's first token or on None.
        /// </summary>
        public TRead ReadJsonGeneric(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            return Read(ref reader, typeof(TRead), options);
        }

        /// <summary>
        /// Null becomes JSON null without calling Serialize, so Serialize never receives null. A
        /// null writer is reported as a JsonException that wraps an ArgumentNullException.
        /// </summary>
        public void WriteJsonGeneric(Utf8JsonWriter writer, TWrite value, JsonSerializerOptions options)
        {
            if (writer == null)
                throw new JsonException("Serializing JSON failed because of an invalid JSON writer.", new ArgumentNullException(nameof(writer)));

            if (value == null)
                writer.WriteNullValue();
            else if (_useObjects) {
                writer.WriteStartObject();

                Serialize(writer, value, options);

                writer.WriteEndObject();
            }
            else if (_useArrays) {
                writer.WriteStartArray();

                Serialize(writer, value, options);

                writer.WriteEndArray();
            }
            else
                Serialize(writer, value, options);
        }

        /// <summary>
        /// Checks where a scalar token may appear. At top level it may appear only when no property
        /// name is set, inside an object only after a property name, and anywhere inside an array.
        /// Any other start state, such as an end token, is rejected.
        /// </summary>
        private static void ValidateState(JsonTokenType startTokenType, string propertyName)
        {
            switch (startTokenType) {
                case JsonTokenType.None:
                    if (propertyName != null)
                        throw new JsonException($"Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: {propertyName}");

                    break;

                case JsonTokenType.StartObject:
                    {
                        if (propertyName == null)
                            throw new JsonException("Deserializing JSON failed because of a missing property name or an unexpected JSON object start token.");
                    }

                    break;

                case JsonTokenType.StartArray:
                    break;

                default:
                    throw new JsonException($"Deserializing JSON failed because of an unexpected JSON token: {startTokenType}");
            }
        }

        /// <summary>
        /// Used in create mode, where a scalar token either builds the result or makes the read
        /// fail at once.
        /// </summary>
        private static TRead ReturnDeserialized(TRead existingValue, bool deserialized)
        {
            if (!deserialized)
                throw new JsonException("Deserializing JSON failed because the current value was not deserialized to the existing value.");

            return existingValue;
        }

        /// <summary>
        /// Invariant culture keeps parsing independent of the machine's locale, and RoundtripKind
        /// keeps the Kind that the text states, such as UTC for a trailing Z.
        /// </summary>
        protected static bool TryParseDateTime(string value, out DateTime result)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result);
        }

        /// <summary>
        /// Each hook returns true when it has handled the token; the defaults decline everything,
        /// and Read then retries DeserializeObject before failing. For a nested object or array the
        /// reader is on the start token, and the hook must consume through the end token, because
        /// Read's next step is reader.Read().
        /// </summary>
        protected virtual bool DeserializeObject(ref TRead existingValue, string propertyName, ref Utf8JsonReader reader, JsonSerializerOptions options, ref IDirectJsonValidator validator)
        {
            return false;
        }

        protected virtual bool DeserializeArray(ref TRead existingValue, string propertyName, ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            return false;
        }

        protected virtual bool DeserializeBool(ref TRead existingValue, string propertyName, bool value)
        {
            return false;
        }

        protected virtual bool DeserializeNumber(ref TRead existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            return false;
        }

        protected virtual bool DeserializeString(ref TRead existingValue, string propertyName, string value)
        {
            return false;
        }

        protected virtual bool DeserializeNull(ref TRead existingValue, string propertyName)
        {
            return false;
        }

        public sealed override TRead Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Create mode starts from default and lets the first value token build the result;
            // fill mode starts from ExistingValue.
            var existingValue = _create ? default : ExistingValue;
            var validator = Validator;
            var propertyNames = PropertyNames;
            // A None token sets this flag, and the loop condition reads it through its bool cast
            // to carry on to the first real token.
            var noneDeserialized = new AutoResetProperty<bool>();
            // Tracks the enclosing container: None before it, StartObject or StartArray while
            // inside it, EndObject or EndArray once it is closed. For example, in {"a":1}
            // StartObject sets it, PropertyName stores "a", Number calls DeserializeNumber with
            // "a", and EndObject closes it and ends the loop.
            var startTokenType = JsonTokenType.None;
            // Holds the last property name read; it is not cleared after that property's value.
            string propertyName = null;

            // Loops while inside an object or array, or while the None flag asks for one more
            // token; a top-level scalar in fill mode runs one pass.
            do {
                var tokenType = reader.TokenType;
                var deserialized = false;

                try {
                    switch (tokenType) {
                        case JsonTokenType.None:
                            noneDeserialized.SetValue(true);
                            deserialized = true;

                            break;

                        case JsonTokenType.StartObject:
                            // Already inside a container, so this is a nested object: inside an
                            // object it needs a property name, inside an array it may appear
                            // freely, and in both cases it goes to DeserializeObject.
                            if (startTokenType != JsonTokenType.None) {
                                switch (startTokenType) {
                                    case JsonTokenType.StartObject:
                                        if (propertyName == null)
                                            throw new JsonException("Deserializing JSON failed because of a missing property name or an unexpected JSON object start token.");

                                        break;

                                    case JsonTokenType.StartArray:
                                        break;

                                    default:
                                        throw new JsonException($"Deserializing JSON failed because of an unexpected JSON token: {startTokenType}");
                                }

                                deserialized = DeserializeObject(ref existingValue, propertyName, ref reader, options, ref validator);
                            }
                            else if (propertyName == null) {
                                // Top-level object: create mode hands the whole object to
                                // DeserializeObject and returns, while fill mode records it as the
                                // container and goes on to its properties.
                                if (_create) {
                                    if (DeserializeObject(ref existingValue, null, ref reader, options, ref validator))
                                        return existingValue;

                                    throw new JsonException("Deserializing JSON failed because the current object was not deserialized to the value.");
                                }

                                startTokenType = JsonTokenType.StartObject;
                                deserialized = true;
                            }
                            else
                                throw new JsonException($"Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: {propertyName}");

                            break;

                        case JsonTokenType.EndObject:
                            // An end token must close the object that this Read opened.
                            if (startTokenType != JsonTokenType.StartObject)
                                throw new JsonException("Deserializing JSON failed because of an unexpected JSON object end token.");

                            startTokenType = JsonTokenType.EndObject;

                            break;

                        case JsonTokenType.StartArray:
                            // Mirrors the StartObject case for arrays, with nested arrays going to
                            // DeserializeArray.
                            if (startTokenType != JsonTokenType.None) {
                                switch (startTokenType) {
                                    case JsonTokenType.StartObject:
                                        if (propertyName == null)
                                            throw new JsonException("Deserializing JSON failed because of a missing property name or an unexpected JSON array start token.");

                                        break;

                                    case JsonTokenType.StartArray:
                                        break;

                                    default:
                                        throw new JsonException($"Deserializing JSON failed because of an unexpected JSON token: {startTokenType}");
                                }

                                deserialized = DeserializeArray(ref existingValue, propertyName, ref reader, options);
                            }
                            else if (propertyName == null) {
                                if (_create) {
                                    if (DeserializeArray(ref existingValue, null, ref reader, options))
                                        return existingValue;

                                    throw new JsonException("Deserializing JSON failed because the current array was not deserialized to the value.");
                                }

                                startTokenType = JsonTokenType.StartArray;
                                deserialized = true;
                            }
                            else
                                throw new JsonException($"Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: {propertyName}");

                            break;

                        case JsonTokenType.EndArray:
                            if (startTokenType != JsonTokenType.StartArray)
                                throw new JsonException("Deserializing JSON failed because of an unexpected JSON array end token.");

                            startTokenType = JsonTokenType.EndArray;

                            break;

                        case JsonTokenType.PropertyName:
                            // Property names are accepted only directly inside the object this
                            // Read opened; names in nested values are consumed by the hooks.
                            if (startTokenType != JsonTokenType.StartObject)
                                throw new JsonException("Deserializing JSON failed because of a missing JSON object start token.");

                            propertyName = reader.GetString();

                            if (propertyName == null)
                                throw new JsonException("Deserializing JSON failed because of an invalid property name.");

                            deserialized = true;

                            break;

                        case JsonTokenType.String: {
                                ValidateState(startTokenType, propertyName);

                                var value = reader.GetString();

                                deserialized = DeserializeString(ref existingValue, propertyName, value);

                                if (_create)
                                    return ReturnDeserialized(existingValue, deserialized);
                            }

                            break;

                        case JsonTokenType.Number: {
                                ValidateState(startTokenType, propertyName);

                                IConvertible value;

                                // Tries the narrowest exact form first: long, then ulong, then
                                // decimal, then double. So 3 stays an integer, 3.5 goes through
                                // decimal, and only numbers beyond decimal go through double.
                                if (reader.TryGetInt64(out var longValue))
                                    value = new ConvertibleBigInteger(longValue);
                                else if (reader.TryGetUInt64(out var ulongValue))
                                    value = new ConvertibleBigInteger(ulongValue);
                                else if (reader.TryGetDecimal(out var decimalValue))
                                    value = ConvertibleBigInteger.Create(decimalValue);
                                else if (reader.TryGetDouble(out var doubleValue))
                                    value = ConvertibleBigInteger.Create(doubleValue);
                                else
                                    throw new JsonException("Deserializing JSON failed because parsing the current number failed.");

                                // validator is passed by ref so the hook can replace it; the
                                // replacement is the instance checked after the loop.
                                deserialized = DeserializeNumber(ref existingValue, propertyName, value, ref validator);

                                // In create mode a scalar is the whole value, so Read returns here
                                // without reading further.
                                if (_create)
                                    return ReturnDeserialized(existingValue, deserialized);
                            }

                            break;

                        case JsonTokenType.True:
                        case JsonTokenType.False: {
                                ValidateState(startTokenType, propertyName);

                                var value = reader.GetBoolean();

                                deserialized = DeserializeBool(ref existingValue, propertyName, value);

                                if (_create)
                                    return ReturnDeserialized(existingValue, deserialized);
                            }

                            break;

                        case JsonTokenType.Null: {
                                ValidateState(startTokenType, propertyName);

                                // When the options skip nulls on write, a null on read counts as
                                // handled without calling DeserializeNull, leaving the target
                                // unchanged; in create mode the result is then default.
                                if (options != null && (options.IgnoreNullValues || options.DefaultIgnoreCondition == JsonIgnoreCondition.WhenWritingNull))
                                    deserialized = true;
                                else
                                    deserialized = DeserializeNull(ref existingValue, propertyName);

                                if (_create)
                                    return ReturnDeserialized(existingValue, deserialized);
                            }

                            break;

                        default:
                            throw new JsonException($"Deserializing JSON failed because of an unexpected JSON token: {tokenType}");
                    }

                    // This break leaves the do loop itself, so reader.Read() below is skipped and
                    // the reader stays on the end token, where JsonConverter.Read must leave it.
                    if (startTokenType == JsonTokenType.EndObject || startTokenType == JsonTokenType.EndArray)
                        break;

                    // A hook that declined the token gets one more chance through
                    // DeserializeObject with the same property name.
                    if (!deserialized)
                        deserialized = DeserializeObject(ref existingValue, propertyName, ref reader, options, ref validator);
                }
                catch (JsonException) {
                    throw;
                }
                catch (Exception exception) {
                    throw new JsonException(propertyName == null
                        ? $"Deserializing JSON failed because an error occurred while a new instance of type '{typeof(TRead)}' was created from a specified value."
                        : $"Deserializing JSON failed because an error occurred while a specified value was deserialized to the property with the following name: {propertyName}", exception);
                }

                // Running out of input while still inside a container means that its end token is
                // missing.
                var read = reader.Read();

                if (!read && startTokenType != JsonTokenType.None)
                    throw new JsonException(startTokenType == JsonTokenType.StartObject
                        ? "Deserializing JSON failed because of a missing JSON object end token."
                        : "Deserializing JSON failed because of a missing JSON array end token.");

                if (deserialized) {
                    // A name is removed only after its value token has been handled inside the
                    // object, not on the name token itself. For example, with required {"a","b"}
                    // and input {"a":1}, "a" is removed and the final check reports b.
                    if (propertyNames != null && propertyName != null && tokenType != JsonTokenType.None && tokenType != JsonTokenType.PropertyName && startTokenType == JsonTokenType.StartObject)
                        propertyNames.Remove(propertyName);
                }
                else
                    throw new JsonException(string.IsNullOrEmpty(propertyName)
                        ? "Deserializing JSON failed because the current value was not deserialized to the value."
                        : $"Deserializing JSON failed because the current value was not deserialized to the value of property '{propertyName}'.");
            } while (startTokenType == JsonTokenType.StartObject || startTokenType == JsonTokenType.StartArray || (bool) noneDeserialized);

            // Checked only after the loop has ended; a null or empty Message means the value
            // passed.
            if (validator != null) {
                var message = validator.Message;

                if (!string.IsNullOrEmpty(message))
                    throw new JsonException(message);
            }

            if (propertyNames != null && propertyNames.Count > 0)
                throw new JsonException($"Deserializing JSON failed because the following required properties have not been deserialized: {string.Join(", ", propertyNames)}");

            return existingValue;
        }

        /// <summary>
        /// Routes serializer writes through WriteJsonGeneric, so null handling and bracket wrapping
        /// match the non-generic path.
        /// </summary>
        public sealed override void Write(Utf8JsonWriter writer, TRead value, JsonSerializerOptions options)
        {
            WriteJsonGeneric(writer, (TWrite) (object) value, options);
        }
    }

    /// <summary>
    /// Shorthand for converters whose read and write types are the same; the one-argument
    /// constructor selects fill mode.
    /// </summary>
    internal abstract class DirectJsonConverter<T> : DirectJsonConverter<T, T>
    {
        protected DirectJsonConverter(JsonType jsonType, bool create) : base(jsonType, create)
        {
        }

        protected DirectJsonConverter(JsonType jsonType) : base(jsonType, false)
        {
        }
    }
}
