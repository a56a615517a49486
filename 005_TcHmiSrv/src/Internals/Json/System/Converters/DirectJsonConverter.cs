/*
 * Base for converters that walk System.Text.Json tokens one by one and pass each value to a
 * virtual hook. Read tracks whether it is at the top level or inside an object or array, and which
 * property name is pending. It calls the matching Deserialize method and, at the end, checks the
 * validator and the required property names. In fill mode the hooks update ExistingValue; in
 * create mode, used by DirectJsonCreator, a single top-level value is built and returned. Writing
 * emits null for null, otherwise Serialize output, bracketed when the JSON type asks for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Internals.Synchronization.Properties;
using JetBrains.Annotations;

namespace Internals.Json.System.Converters
{
    /// <summary>
    /// TRead is what reading produces and must derive from TWrite, the type accepted for writing,
    /// so Write can pass a read value straight to WriteJsonGeneric.
    /// </summary>
    internal abstract class DirectJsonConverter<TRead, TWrite> : JsonConverter<TRead>, IDirectJsonConverter, IDirectJsonConverterReader<TRead>
        where TRead : TWrite
    {
        #region Fields

        /// <summary>
        /// Selects create mode: Read starts from default instead of ExistingValue and returns as
        /// soon as a top-level value has been handled.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly bool _create;

        /// <summary>
        /// Together with _useObjects this decides whether WriteJsonGeneric brackets Serialize's
        /// output; the constructor never sets both.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly bool _useArrays;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly bool _useObjects;

        #endregion
        #region Constructors

        internal DirectJsonConverter(JsonType jsonType, bool create = false)
        {
            if (jsonType == JsonType.None)
            {
                throw new ArgumentException($"JSON type cannot be '{jsonType}'.", nameof(jsonType));
            }

            // The Simple flag wins over everything else and gives bare values. Otherwise only an
            // exact Object or Array turns wrapping on. For example, Array sets _useArrays and
            // output gets surrounding brackets, while a combined flag value without Simple writes
            // unwrapped.
            if (jsonType.HasFlag(JsonType.Simple))
            {
                _useObjects = false;
                _useArrays = false;
            }
            else
            {
                _useObjects = jsonType == JsonType.Object;
                _useArrays = jsonType == JsonType.Array;
            }

            _create = create;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Fill-mode starting value; Read takes it once per call and the hooks update it through
        /// their ref parameter. The base returns default, so without an override the hooks start
        /// from null or the zero value.
        /// </summary>
        [CanBeNull]
        protected virtual TRead ExistingValue => default;

        /// <summary>
        /// Read fetches this once and passes it by ref to the object and number hooks. After the
        /// last token, a non-empty Message becomes the text of a JsonException.
        /// </summary>
        [CanBeNull]
        protected virtual IDirectJsonValidator Validator => default;

        /// <summary>
        /// Required property names. Read removes names from the very set returned here as values
        /// under them are handled, then throws listing any names still left.
        /// </summary>
        [CanBeNull]
        protected virtual HashSet<string> PropertyNames => default;

        #endregion
        #region Methods

        #region JSON

        /// <summary>
        /// Untyped entry point; returns the result of the sealed Read as object.
        /// </summary>
        public object? ReadJson(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            return ReadJsonGeneric(ref reader, options);
        }

        public void WriteJson(Utf8JsonWriter writer, object? value, JsonSerializerOptions options)
        {
            // The cast throws InvalidCastException when value is neither null nor a TWrite.
            WriteJsonGeneric(writer, (TWrite?)value, options);
        }

        public TRead? ReadJsonGeneric(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            // Read never looks at typeToConvert, so passing typeof(TRead) only satisfies the
            // signature.
            return Read(ref reader, typeof(TRead), options);
        }

        public void WriteJsonGeneric(Utf8JsonWriter writer, TWrite? value, JsonSerializerOptions options)
        {
            // A missing writer is reported as a JsonException with the ArgumentNullException as
            // inner exception.
            if (writer == null)
            {
                throw new JsonException("Serializing JSON failed because of an invalid JSON writer.", new ArgumentNullException(nameof(writer)));
            }

            // Null becomes a JSON null here, so Serialize is only ever called with a non-null
            // value.
            if (value == null)
            {
                writer.WriteNullValue();

                return;
            }

            // For object and array types Serialize writes only the members or elements; the
            // enclosing tokens come from here.
            if (_useObjects)
            {
                writer.WriteStartObject();
                Serialize(writer, value, options);
                writer.WriteEndObject();
            }
            else if (_useArrays)
            {
                writer.WriteStartArray();
                Serialize(writer, value, options);
                writer.WriteEndArray();
            }
            else
            {
                Serialize(writer, value, options);
            }
        }

        /// <summary>
        /// Writes the content of a non-null value; WriteJsonGeneric adds any enclosing object or
        /// array tokens around it.
        /// </summary>
        protected abstract void Serialize(Utf8JsonWriter writer, TWrite value, JsonSerializerOptions options);

        /// <summary>
        /// Checks that a value token may appear in the current state. At the top level no property
        /// name may be pending, and inside an object one must be. Inside an array anything goes,
        /// and any other state, such as after an end token, is an error.
        /// </summary>
        static void ValidateState(JsonTokenType startTokenType, string? propertyName)
        {
            switch (startTokenType)
            {
                case JsonTokenType.None:
                    {
                        if (propertyName != null)
                        {
                            throw new JsonException("Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: " + propertyName);
                        }

                        break;
                    }

                case JsonTokenType.StartObject:
                    {
                        if (propertyName == null)
                        {
                            throw new JsonException("Deserializing JSON failed because of a missing property name or an unexpected JSON object start token.");
                        }

                        break;
                    }

                case JsonTokenType.StartArray:
                    {
                        break;
                    }

                default:
                    {
                        throw new JsonException("Deserializing JSON failed because of an unexpected JSON token: " + startTokenType);
                    }
            }
        }

        /// <summary>
        /// Create-mode result for scalar tokens: a hook that returned false yields a JsonException
        /// instead of a silent default.
        /// </summary>
        static TRead ReturnDeserialized(TRead existingValue, bool deserialized)
        {
            if (!deserialized)
            {
                throw new JsonException("Deserializing JSON failed because the current value was not deserialized to the existing value.");
            }

            return existingValue;
        }

        #endregion
        #region Date and time

        /// <summary>
        /// Uses the invariant culture, and RoundtripKind keeps the kind the text states. A trailing
        /// 'Z' gives a UTC value, an offset a local one, and text without zone information an
        /// unspecified one.
        /// </summary>
        protected static bool TryParseDateTime(string value, out DateTime result)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result);
        }

        #endregion
        #region JSON converter

        /// <summary>
        /// Fill-mode hooks return true when they handled the token and false otherwise; Read turns
        /// an unhandled token into a JsonException after advancing. This hook is called with the
        /// reader on a StartObject nested inside the value and must then consume it up to its end
        /// token. It is also the fallback for any token whose own hook returned false, with the
        /// reader still on that token. An override here can therefore take over every kind of
        /// value.
        /// </summary>
        [SuppressMessage("ReSharper", "UseNameofExpression")]
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual bool DeserializeObject(ref TRead? existingValue, string? propertyName, ref Utf8JsonReader reader, JsonSerializerOptions? options, ref IDirectJsonValidator? validator)
        {
            return false;
        }

        /// <summary>
        /// Called with the reader on a StartArray nested inside the value. Returning true means the
        /// reader was left on the matching EndArray, since Read advances from wherever the hook
        /// stops.
        /// </summary>
        [SuppressMessage("ReSharper", "UseNameofExpression")]
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual bool DeserializeArray(ref TRead? existingValue, string? propertyName, ref Utf8JsonReader reader, JsonSerializerOptions? options)
        {
            return false;
        }

        /// <summary>
        /// propertyName is null for a top-level value or an array element and names the owning
        /// property otherwise; the same holds for the other hooks.
        /// </summary>
        [SuppressMessage("ReSharper", "UseNameofExpression")]
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual bool DeserializeBool(ref TRead? existingValue, string? propertyName, bool value)
        {
            return false;
        }

        /// <summary>
        /// value wraps the number in whichever of the four forms Read managed to parse.
        /// </summary>
        [SuppressMessage("ReSharper", "UseNameofExpression")]
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual bool DeserializeNumber(ref TRead? existingValue, string? propertyName, IConvertible value, ref IDirectJsonValidator? validator)
        {
            return false;
        }

        [SuppressMessage("ReSharper", "UseNameofExpression")]
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual bool DeserializeString(ref TRead? existingValue, string? propertyName, string value)
        {
            return false;
        }

        /// <summary>
        /// Not called when the options ignore nulls; see the Null case in Read.
        /// </summary>
        [SuppressMessage("ReSharper", "UseNameofExpression")]
        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual bool DeserializeNull(ref TRead? existingValue, string? propertyName)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Reads one JSON value starting at the reader's current token and leaves the reader on
        /// that value's last token. Example in fill mode with {"a":1}. StartObject enters the
        /// object and PropertyName stores "a". The number goes to DeserializeNumber with "a", and
        /// EndObject ends the loop with the reader still on it.
        /// </summary>
        public sealed override TRead? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Each call takes its own starting value, validator and required-name set; in create
            // mode only a hook can supply the value.
            var existingValue = !_create ? ExistingValue : default;
            var validator = Validator;
            var propertyNames = PropertyNames;
            // Lets a pass that began on JsonTokenType.None, before the reader's first Read, send
            // the loop round again.
            var autoReset = new AutoResetProperty<bool>();
            // None means top level, StartObject or StartArray means inside the value being read,
            // and EndObject or EndArray means it has closed. propertyName keeps the last name read
            // and is not cleared between values.
            var startTokenType = JsonTokenType.None;
            string? propertyName = null;

            // One pass per token. The loop continues while the value is open; at the top level a
            // scalar gets a single pass unless the None pass asked for another.
            do
            {
                var tokenType = reader.TokenType;
                var deserialized = false;

                try
                {
                    switch (tokenType)
                    {
                        case JsonTokenType.None:
                            {
                                // Nothing to handle yet. The loop runs again on the first real
                                // token once reader.Read() below has advanced.
                                autoReset.SetValue(true);
                                deserialized = true;

                                break;
                            }

                        case JsonTokenType.StartObject:
                            {
                                // A StartObject inside the already entered object or array is a
                                // nested value and goes to the object hook with the pending name.
                                if (startTokenType != JsonTokenType.None)
                                {
                                    ValidateState(startTokenType, propertyName);

                                    deserialized = DeserializeObject(ref existingValue, propertyName, ref reader, options, ref validator);
                                }
                                else if (propertyName == null)
                                {
                                    // Create mode: the whole object goes to the object hook, which
                                    // has to consume it, and its result is returned at once.
                                    if (_create)
                                    {
                                        if (DeserializeObject(ref existingValue, null, ref reader, options, ref validator))
                                        {
                                            return existingValue;
                                        }

                                        throw new JsonException("Deserializing JSON failed because the current object was not deserialized to the value.");
                                    }

                                    // Fill mode: enter the object; its properties arrive on later
                                    // passes.
                                    startTokenType = JsonTokenType.StartObject;
                                    deserialized = true;
                                }
                                else
                                {
                                    throw new JsonException("Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: " + propertyName);
                                }

                                break;
                            }

                        case JsonTokenType.EndObject:
                            {
                                // Only the object this call entered can close here, because nested
                                // objects are consumed by the hooks.
                                if (startTokenType != JsonTokenType.StartObject)
                                {
                                    throw new JsonException("Deserializing JSON failed because of an unexpected JSON object end token.");
                                }

                                // Recording the end state makes the check after the switch leave
                                // the loop without reading past the closing token.
                                startTokenType = JsonTokenType.EndObject;

                                break;
                            }

                        case JsonTokenType.StartArray:
                            {
                                if (startTokenType != JsonTokenType.None)
                                {
                                    // Inside an object a nested array needs a pending property
                                    // name; inside an array it is just another element.
                                    if (startTokenType == JsonTokenType.StartObject)
                                    {
                                        if (propertyName == null)
                                        {
                                            throw new JsonException("Deserializing JSON failed because of a missing property name or an unexpected JSON array start token.");
                                        }
                                    }
                                    else if (startTokenType != JsonTokenType.StartArray)
                                    {
                                        throw new JsonException("Deserializing JSON failed because of an unexpected JSON token: " + startTokenType);
                                    }

                                    deserialized = DeserializeArray(ref existingValue, propertyName, ref reader, options);
                                }
                                else if (propertyName == null)
                                {
                                    if (_create)
                                    {
                                        // Create mode, same as for objects: the array hook has to
                                        // consume the whole array and its result is returned
                                        // directly.
                                        if (DeserializeArray(ref existingValue, null, ref reader, options))
                                        {
                                            return existingValue;
                                        }

                                        throw new JsonException("Deserializing JSON failed because the current array was not deserialized to the value.");
                                    }

                                    // Fill mode: enter the array; each element is handled on a
                                    // later pass with propertyName null.
                                    startTokenType = JsonTokenType.StartArray;
                                    deserialized = true;
                                }
                                else
                                {
                                    throw new JsonException("Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: " + propertyName);
                                }

                                break;
                            }

                        case JsonTokenType.EndArray:
                            {
                                if (startTokenType != JsonTokenType.StartArray)
                                {
                                    throw new JsonException("Deserializing JSON failed because of an unexpected JSON array end token.");
                                }

                                startTokenType = JsonTokenType.EndArray;

                                break;
                            }

                        case JsonTokenType.PropertyName:
                            {
                                // Property names only reach this loop inside the object this call
                                // entered; names in nested objects are read by the hooks.
                                if (startTokenType != JsonTokenType.StartObject)
                                {
                                    throw new JsonException("Deserializing JSON failed because of a missing JSON object start token.");
                                }

                                propertyName = reader.GetString() ?? throw new JsonException("Deserializing JSON failed because of an invalid property name.");
                                deserialized = true;

                                break;
                            }

                        case JsonTokenType.String:
                            {
                                // The pending name, or null at the top level or in an array, tells
                                // the hook which member the string belongs to.
                                ValidateState(startTokenType, propertyName);

                                var value = reader.GetString()!;
                                deserialized = DeserializeString(ref existingValue, propertyName, value);

                                // In create mode a scalar is the whole value, so it is returned at
                                // once and the reader stays on it.
                                if (_create)
                                {
                                    return ReturnDeserialized(existingValue, deserialized);
                                }

                                break;
                            }

                        case JsonTokenType.Number:
                            {
                                ValidateState(startTokenType, propertyName);

                                IConvertible value;

                                // Tried from narrowest to widest, so that integers keep their
                                // exact value, fractions go through decimal and only values
                                // beyond decimal's range fall back to double.
                                if (reader.TryGetInt64(out var longValue))
                                {
                                    value = new ConvertibleBigInteger(longValue);
                                }
                                else if (reader.TryGetUInt64(out var ulongValue))
                                {
                                    // Example: 18446744073709551615 is too large for long but fits
                                    // ulong, so this branch takes it; 1.5 fails both integer reads
                                    // and lands in the decimal branch.
                                    value = new ConvertibleBigInteger(ulongValue);
                                }
                                else if (reader.TryGetDecimal(out var decimalValue))
                                {
                                    value = ConvertibleBigInteger.Create(decimalValue);
                                }
                                else if (reader.TryGetDouble(out var doubleValue))
                                {
                                    value = ConvertibleBigInteger.Create(doubleValue);
                                }
                                else
                                {
                                    // Reached only when even double cannot hold the number.
                                    throw new JsonException("Deserializing JSON failed because parsing the current number failed.");
                                }

                                deserialized = DeserializeNumber(ref existingValue, propertyName, value, ref validator);

                                if (_create)
                                {
                                    return ReturnDeserialized(existingValue, deserialized);
                                }

                                break;
                            }

                        case JsonTokenType.True:
                        case JsonTokenType.False:
                            {
                                ValidateState(startTokenType, propertyName);

                                var value = reader.GetBoolean();
                                deserialized = DeserializeBool(ref existingValue, propertyName, value);

                                if (_create)
                                {
                                    return ReturnDeserialized(existingValue, deserialized);
                                }

                                break;
                            }

                        case JsonTokenType.Null:
                            {
                                ValidateState(startTokenType, propertyName);

                                // When the options ignore nulls, the token counts as handled
                                // without calling DeserializeNull, so the value keeps what it had.
                                // Example with DefaultIgnoreCondition WhenWritingNull: {"a":null}
                                // leaves existingValue unchanged and still removes "a" from the
                                // required names. In create mode this returns default.
                                deserialized = (options != null)
                                    ? (options.IgnoreNullValues || options.DefaultIgnoreCondition == JsonIgnoreCondition.WhenWritingNull)
                                        ? true
                                        : DeserializeNull(ref existingValue, propertyName)
                                    : DeserializeNull(ref existingValue, propertyName);

                                if (_create)
                                {
                                    return ReturnDeserialized(existingValue, deserialized);
                                }

                                break;
                            }

                        default:
                            {
                                throw new JsonException("Deserializing JSON failed because of an unexpected JSON token: " + tokenType);
                            }
                    }

                    // Leave as soon as the entered object or array has closed, with the reader on
                    // its end token.
                    if (startTokenType == JsonTokenType.EndObject || startTokenType == JsonTokenType.EndArray)
                    {
                        break;
                    }

                    // Fallback: a token its specific hook did not handle gets one more chance in
                    // DeserializeObject.
                    if (!deserialized)
                    {
                        deserialized = DeserializeObject(ref existingValue, propertyName, ref reader, options, ref validator);
                    }
                }
                catch (JsonException)
                {
                    // JsonExceptions pass through unchanged. Anything else a hook throws, such as
                    // the ArgumentException or NotImplementedException from DirectJsonCreator, is
                    // wrapped with the pending property name or, at the top level, the target
                    // type.
                    throw;
                }
                catch (Exception exception)
                {
                    throw new JsonException(propertyName == null
                        ? $"Deserializing JSON failed because an error occurred while a new instance of type '{typeof(TRead)}' was created from a specified value."
                        : "Deserializing JSON failed because an error occurred while a specified value was deserialized to the property with the following name: " + propertyName, exception);
                }

                // Advancing happens here, after the handlers run, so a handler that consumed a
                // nested value leaves the reader on its last token. A single top-level value is
                // not advanced past, so the reader stays on it.
                var readerRead = (startTokenType == JsonTokenType.None && tokenType != JsonTokenType.None) || reader.Read();

                // A reader that holds no tokens at all would otherwise restart the None pass
                // forever.
                if (!readerRead && tokenType == JsonTokenType.None)
                {
                    throw new JsonException("Deserializing JSON failed because of missing JSON data.");
                }

                if (!readerRead && startTokenType != JsonTokenType.None)
                {
                    // The reader ran out while the entered object or array was still open.
                    throw new JsonException(startTokenType == JsonTokenType.StartObject
                        ? "Deserializing JSON failed because of a missing JSON object end token."
                        : "Deserializing JSON failed because of a missing JSON array end token.");
                }

                if (!deserialized)
                {
                    // Checked only after the reader has moved on, so a hook that returned false
                    // always ends in this JsonException, naming the pending property if there is
                    // one.
                    throw new JsonException(string.IsNullOrEmpty(propertyName)
                        ? "Deserializing JSON failed because the current value was not deserialized to the value."
                        : $"Deserializing JSON failed because the current value was not deserialized to the value of property '{propertyName}'.");
                }

                // A required name counts as supplied once a value under it was handled inside the
                // entered object; the name token itself does not count. Example: required
                // {"a","b"} with input {"a":1} leaves "b", which fails below.
                if (propertyNames != null && propertyName != null && tokenType != JsonTokenType.None && tokenType != JsonTokenType.PropertyName && startTokenType == JsonTokenType.StartObject)
                {
                    propertyNames.Remove(propertyName);
                }
            }
            while (startTokenType == JsonTokenType.StartObject || startTokenType == JsonTokenType.StartArray || autoReset);

            // Validation and required names are checked only after the whole value has been read.
            var validatorMessage = validator?.Message;

            if (!string.IsNullOrEmpty(validatorMessage))
            {
                throw new JsonException(validatorMessage);
            }

            if (propertyNames != null && propertyNames.Count > 0)
            {
                throw new JsonException("Deserializing JSON failed because the following required properties have not been deserialized: " + string.Join(", ", propertyNames));
            }

            // In fill mode this is ExistingValue as the hooks left it.
            return existingValue;
        }

        /// <summary>
        /// Goes through WriteJsonGeneric, so null handling and wrapping match WriteJson.
        /// </summary>
        public sealed override void Write(Utf8JsonWriter writer, TRead value, JsonSerializerOptions options)
        {
            WriteJsonGeneric(writer, value, options);
        }

        #endregion
    }

    /// <summary>
    /// Single-type form for converters that read and write the same type.
    /// </summary>
    internal abstract class DirectJsonConverter<T> : DirectJsonConverter<T, T>
    {
        #region Constructors

        protected DirectJsonConverter(JsonType jsonType, bool create) : base(jsonType, create) {}
        protected DirectJsonConverter(JsonType jsonType) : base(jsonType) {}

        #endregion
    }

    /// <summary>
    /// Create-mode base. Each hook accepts only a top-level value, with a null property name, and
    /// replaces the value with what the matching CreateFrom method builds. Unless overridden, the
    /// CreateFrom methods throw NotImplementedException, which Read wraps in a JsonException naming
    /// the type.
    /// </summary>
    internal abstract class DirectJsonCreator<T> : DirectJsonConverter<T>
    {
        #region Constructors

        protected DirectJsonCreator(JsonType jsonType) : base(jsonType, true) {}

        #endregion
        #region Methods

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromObject(ref Utf8JsonReader reader, JsonSerializerOptions? options)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an object is not implemented.");
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromArray(ref Utf8JsonReader reader, JsonSerializerOptions? options)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an array is not implemented.");
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromBool(bool value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a boolean value is not implemented.");
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromNumber(IConvertible value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an integer is not implemented.");
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromString(string value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a string is not implemented.");
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromBytes(byte[] value)
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an array of bytes is not implemented.");
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual T? CreateFromNull()
        {
            throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a null value is not implemented.");
        }

        protected sealed override bool DeserializeObject(ref T? existingValue, string? propertyName, ref Utf8JsonReader reader, JsonSerializerOptions? options, ref IDirectJsonValidator? validator)
        {
            // Through Read in create mode every value is top level, so propertyName is null here;
            // the ArgumentException covers any call that passes a name.
            if (propertyName == null)
            {
                existingValue = CreateFromObject(ref reader, options);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeArray(ref T? existingValue, string? propertyName, ref Utf8JsonReader reader, JsonSerializerOptions? options)
        {
            if (propertyName == null)
            {
                existingValue = CreateFromArray(ref reader, options);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeBool(ref T? existingValue, string? propertyName, bool value)
        {
            if (propertyName == null)
            {
                existingValue = CreateFromBool(value);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeNumber(ref T? existingValue, string? propertyName, IConvertible value, ref IDirectJsonValidator? validator)
        {
            if (propertyName == null)
            {
                existingValue = CreateFromNumber(value);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeString(ref T? existingValue, string? propertyName, string value)
        {
            if (propertyName == null)
            {
                existingValue = CreateFromString(value);

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        protected sealed override bool DeserializeNull(ref T? existingValue, string? propertyName)
        {
            if (propertyName == null)
            {
                existingValue = CreateFromNull();

                return true;
            }

            throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
        }

        #endregion
    }
}
