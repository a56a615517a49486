/*
 * Base for Json.NET converters that walk the reader's tokens themselves and hand each value to a
 * typed hook, such as DeserializeObject, DeserializeNumber or DeserializeString, which a subclass
 * overrides. Writing wraps the subclass's Serialize output in object or array tokens, chosen by
 * the JsonType given to the constructor, and writes JSON null for null values. Reading tracks
 * whether it is inside the object or array it opened and which property name came last, and it
 * rejects tokens that arrive out of order. After the loop it checks an optional validator message
 * and any required property names that were never filled. DirectJsonCreator switches to create
 * mode, where the first value token is handed to a CreateFrom method and its result is returned at
 * once.
 */
using System.Diagnostics;
using System.Globalization;
using System.Numerics;
using System.Xml;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Internals.Json.Newtonsoft.Converters;

/// <summary>
/// TRead is the type read and returned, and TWrite is the type Serialize accepts. Because TRead
/// derives from TWrite, WriteJson can pass read values straight to WriteJsonGeneric.
/// </summary>
internal abstract class DirectJsonConverter<TRead, TWrite> : JsonConverter<TRead>, IDirectJsonConverter, IDirectJsonConverterReader<TRead> where TRead : TWrite
{
    /// <summary>
    /// When true, reading starts from default instead of ExistingValue and returns right after the
    /// first value token, or after the hook that takes a top-level object or array, instead of
    /// looping over a container.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly bool _create;

    /// <summary>
    /// When true, WriteJsonGeneric wraps Serialize between StartArray and EndArray. It is set only
    /// for an exact Array type, so it is never true together with _useObjects.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly bool _useArrays;

    /// <summary>
    /// When true, WriteJsonGeneric wraps Serialize between StartObject and EndObject. It is set
    /// only for an exact Object type.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly bool _useObjects;

    /// <summary>
    /// Writes only the contents: a null value never reaches it, and the wrapping tokens come from
    /// WriteJsonGeneric. The serializer argument may be null.
    /// </summary>
    protected abstract void Serialize(JsonWriter writer, TWrite value, JsonSerializer serializer);

    /// <summary>
    /// None is rejected. Any type carrying the Simple flag writes bare values, even if other flags
    /// are also set. Otherwise only an exact Object or Array turns on wrapping, so for example
    /// JsonType.Object sets _useObjects and nothing else.
    /// </summary>
    internal DirectJsonConverter(JsonType jsonType, IEqualityComparer<TRead> comparer, bool create = false)
    {
        if (jsonType == JsonType.None) { throw new ArgumentException($"JSON type cannot be '{jsonType}'.", nameof(jsonType)); }

        if (jsonType.HasFlag(JsonType.Simple))
        {
            this._useObjects = false;
            this._useArrays = false;
        }
        else
        {
            this._useObjects = jsonType == JsonType.Object;
            this._useArrays = jsonType == JsonType.Array;
        }

        this.Comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        this._create = create;
    }

    protected DirectJsonConverter(JsonType jsonType) : this(jsonType, EqualityComparer<TRead>.Default, false) { }

    /// <summary>
    /// Starting value used when the caller supplies none and create mode is off. The protected
    /// ReadJson overload also treats a value unequal to default as an existing value.
    /// </summary>
    protected virtual TRead ExistingValue => default!;

    /// <summary>
    /// Optional; a null validator skips the final check. It is passed by ref to DeserializeObject
    /// and DeserializeNumber, so those hooks can replace it. After the loop, a non-empty Message
    /// fails the read.
    /// </summary>
    protected virtual IDirectJsonValidator Validator => null!;

    /// <summary>
    /// Required property names, read once per call. ReadJson removes names from this set in place
    /// as their values are handled, and any names left over are reported as missing.
    /// </summary>
    protected virtual HashSet<string> PropertyNames => null!;

    protected IEqualityComparer<TRead> Comparer { get; }

    public object? ReadJson(JsonReader? reader, JsonSerializer? serializer) => this.ReadJsonGeneric(reader, serializer);

    /// <summary>
    /// Starts from ExistingValue and goes through the protected overload, which decides from the
    /// Comparer whether that counts as an existing value.
    /// </summary>
    public TRead ReadJsonGeneric(JsonReader? reader, JsonSerializer? serializer) => this.ReadJson(reader, this.ExistingValue, serializer);

    /// <summary>
    /// A null writer throws JsonSerializationException wrapping ArgumentNullException. A null value
    /// writes JSON null without calling Serialize, so subclasses never see null.
    /// </summary>
    public void WriteJsonGeneric(JsonWriter? writer, TWrite value, JsonSerializer? serializer)
    {
        if (writer == null) { throw new JsonSerializationException("Serializing JSON failed because of an invalid JSON writer.", new ArgumentNullException(nameof(writer))); }

        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        if (this._useObjects)
        {
            writer.WriteStartObject();
            this.Serialize(writer, value, serializer!);
            writer.WriteEndObject();
            return;
        }

        if (this._useArrays)
        {
            writer.WriteStartArray();
            this.Serialize(writer, value, serializer!);
            writer.WriteEndArray();
            return;
        }

        this.Serialize(writer, value, serializer!);
    }

    /// <summary>
    /// Checks where a scalar token may appear. At top level it must have no property name, inside
    /// the object it needs one, and inside an array anything goes. Any other state throws.
    /// </summary>
    static void ValidateState(JsonToken startTokenType, string? propertyName, JsonReader reader)
    {
        if (startTokenType == JsonToken.None)
        {
            if (propertyName != null) { throw new JsonDeserializationException($"Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: {propertyName}", reader); }
            return;
        }

        if (startTokenType == JsonToken.StartObject)
        {
            if (propertyName == null) { throw new JsonDeserializationException("Deserializing JSON failed because of a missing property name or an unexpected JSON object start token.", reader); }
            return;
        }

        if (startTokenType == JsonToken.StartArray) return;

        throw new JsonDeserializationException($"Deserializing JSON failed because of an unexpected JSON token: {startTokenType}", reader);
    }

    /// <summary>
    /// Used in create mode to end the read on a scalar: it returns the value when the hook took it
    /// and throws otherwise.
    /// </summary>
    static TRead ReturnDeserialized(TRead existingValue, bool deserialized, JsonReader reader)
    {
        if (deserialized) return existingValue;
        throw new JsonDeserializationException("Deserializing JSON failed because the current value was not deserialized to the existing value.", reader);
    }

    /// <summary>
    /// Strings starting with 'P' are first tried as ISO 8601 durations, so "PT1H30M" becomes 1 h 30
    /// min for DeserializeTimeSpan. A FormatException or a declining hook falls back to
    /// DeserializeString with the original text, as with "Paris". Other exceptions, including one
    /// thrown by the hook, propagate.
    /// </summary>
    bool TryDeserializeTimeSpan(ref TRead existingValue, string propertyName, string value)
    {
        if (value.StartsWith('P'))
        {
            try
            {
                if (this.DeserializeTimeSpan(ref existingValue, propertyName, XmlConvert.ToTimeSpan(value))) return true;
            }
            catch (FormatException) { }
        }

        return this.DeserializeString(ref existingValue, propertyName, value);
    }

    /// <summary>
    /// Helper for subclasses that parses with the invariant culture and keeps the DateTimeKind
    /// implied by the text, such as Utc for a trailing Z.
    /// </summary>
    protected static bool TryParseDateTime(string value, out DateTime result) => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result);

    /// <summary>
    /// Each default hook declines by returning false. A declined value token is then offered to
    /// DeserializeObject under the same property name, and if that also declines, the read fails.
    /// DeserializeNumber receives a long or a wrapped BigInteger for integers, and a boxed double
    /// for floats that DeserializeDouble declined.
    /// </summary>
    protected virtual bool DeserializeObject(ref TRead existingValue, string propertyName, JsonReader reader, JsonSerializer? serializer, ref IDirectJsonValidator? validator) => false;

    protected virtual bool DeserializeArray(ref TRead existingValue, string propertyName, JsonReader reader, JsonSerializer? serializer) => false;

    protected virtual bool DeserializeBool(ref TRead existingValue, string propertyName, bool value) => false;

    protected virtual bool DeserializeNumber(ref TRead existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator) => false;

    protected virtual bool DeserializeDouble(ref TRead existingValue, string propertyName, double value) => false;

    protected virtual bool DeserializeString(ref TRead existingValue, string propertyName, string value) => false;

    protected virtual bool DeserializeDateTime(ref TRead existingValue, string propertyName, DateTime value) => false;

    protected virtual bool DeserializeTimeSpan(ref TRead existingValue, string propertyName, TimeSpan value) => false;

    protected virtual bool DeserializeBytes(ref TRead existingValue, string propertyName, byte[] value) => false;

    protected virtual bool DeserializeNull(ref TRead existingValue, string propertyName) => false;

    /// <summary>
    /// A value unequal to default under the Comparer counts as existing, and its runtime type
    /// becomes objectType. For TRead int, an existing 0 is therefore read as no existing value,
    /// with objectType int.
    /// </summary>
    protected virtual TRead ReadJson(JsonReader reader, TRead existingValue, JsonSerializer? serializer)
    {
        var areEqual = !this.Comparer.Equals(existingValue, default!);
        return this.ReadJson(reader, areEqual ? existingValue.GetType() : typeof(TRead), existingValue, areEqual, serializer);
    }

    /// <summary>
    /// hasExistingValue true demands a non-null value. false demands a value equal to default, and
    /// then the start is default in create mode or ExistingValue otherwise. The reader may be on
    /// None, meaning not yet read, or on the value's first token.
    /// </summary>
    public sealed override TRead ReadJson(JsonReader? reader, Type objectType, TRead existingValue, bool hasExistingValue, JsonSerializer? serializer)
    {
        if (reader == null) { throw new JsonDeserializationException("Deserializing JSON failed because of an invalid JSON reader.", new ArgumentNullException(nameof(reader))); }

        TRead currentValue;

        if (hasExistingValue)
        {
            if (existingValue == null) { throw new JsonDeserializationException("Deserializing JSON failed because the existing value should have a value but is null.", reader, new ArgumentNullException(nameof(existingValue))); }
            currentValue = existingValue;
        }
        else
        {
            if (!this.Comparer.Equals(existingValue, default!)) { throw new JsonDeserializationException("Deserializing JSON failed because the existing value should not have a value but is not null.", reader, new ArgumentException("The existing value must be null.", nameof(existingValue))); }
            currentValue = this._create ? default! : this.ExistingValue;
        }

        // Fetched once per call; these locals are what the hooks receive and what the checks after
        // the loop inspect.
        var validator = this.Validator;
        var propertyNames = this.PropertyNames;
        // Set when the reader has not been read yet; the loop condition reads it, so the pass over
        // the None token goes on to the first real token.
        var deserializing = new AutoResetProperty<bool>();

        // startTokenType is None at top level, StartObject or StartArray inside the container this
        // call opened, and EndObject or EndArray once that container closes. startProperty keeps
        // the latest property name until the next one arrives.
        var startTokenType = JsonToken.None;
        string? startProperty = null;

        do
        {
            var tokenType = reader.TokenType;
            bool deserialized = false;

            try
            {
                switch (tokenType)
                {
                    // No token yet: this pass counts as handled and only advances the reader
                    // below.
                    case JsonToken.None:

                        deserializing.SetValue(true);
                        deserialized = true;
                        break;

                    // A top-level object either becomes this call's container or, in create mode,
                    // goes whole to DeserializeObject with a null name and is returned without
                    // advancing the reader. A nested object goes to DeserializeObject under the
                    // current property name, or a null name inside an array. That hook is expected
                    // to consume the nested object, because the Read below moves past whatever
                    // token it leaves.
                    case JsonToken.StartObject:

                        switch (startTokenType)
                        {
                            case JsonToken.None:

                                if (startProperty == null)
                                {
                                    if (this._create)
                                    {
                                        if (this.DeserializeObject(ref currentValue, null!, reader, serializer, ref validator))
                                        {
                                            return currentValue;
                                        }

                                        throw new JsonDeserializationException("Deserializing JSON failed because the current object was not deserialized to the value.", reader);
                                    }

                                    startTokenType = JsonToken.StartObject;
                                    deserialized = true;
                                }
                                else
                                {
                                    throw new JsonDeserializationException($"Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: {startProperty}", reader);
                                }

                                break;

                            case JsonToken.StartObject:

                                if (startProperty == null) { throw new JsonDeserializationException("Deserializing JSON failed because of a missing property name or an unexpected JSON object start token.", reader); }

                                break;

                            case JsonToken.StartArray:

                                break;

                            default: throw new JsonDeserializationException($"Deserializing JSON failed because of an unexpected JSON token: {startTokenType}", reader);
                        }

                        if (!deserialized)
                        {
                            deserialized = this.DeserializeObject(ref currentValue, startProperty!, reader, serializer, ref validator);
                        }

                        break;

                    // Mirrors the object case: a top-level array becomes the container or, in
                    // create mode, is passed to DeserializeArray and returned. A nested array goes
                    // to DeserializeArray, which is expected to consume it.
                    case JsonToken.StartArray:

                        switch (startTokenType)
                        {
                            case JsonToken.None:

                                if (startProperty == null)
                                {
                                    if (this._create)
                                    {
                                        if (this.DeserializeArray(ref currentValue, null!, reader, serializer))
                                        {
                                            return currentValue;
                                        }

                                        throw new JsonDeserializationException("Deserializing JSON failed because the current array was not deserialized to the value.", reader);
                                    }

                                    startTokenType = JsonToken.StartArray;
                                    deserialized = true;
                                }
                                else
                                {
                                    throw new JsonDeserializationException($"Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: {startProperty}", reader);
                                }

                                break;

                            case JsonToken.StartObject:

                                if (startProperty == null) { throw new JsonDeserializationException("Deserializing JSON failed because of a missing property name or an unexpected JSON array start token.", reader); }

                                break;

                            case JsonToken.StartArray:

                                break;

                            default: throw new JsonDeserializationException($"Deserializing JSON failed because of an unexpected JSON token: {startTokenType}", reader);
                        }

                        if (!deserialized)
                        {
                            deserialized = this.DeserializeArray(ref currentValue, startProperty!, reader, serializer);
                        }

                        break;

                    // A name is valid only directly inside this call's object. It only records the
                    // name; the value follows as the next token.
                    case JsonToken.PropertyName:

                        if (startTokenType != JsonToken.StartObject) { throw new JsonDeserializationException("Deserializing JSON failed because of a missing JSON object start token.", reader); }

                        startProperty = reader.GetString();

                        if (startProperty == null) { throw new JsonDeserializationException("Deserializing JSON failed because of an invalid property name.", reader); }

                        deserialized = true;
                        break;

                    // Json.NET gives integers as long, or as BigInteger when they are too large.
                    // BigInteger is not IConvertible, so it is wrapped in ConvertibleBigInteger. A
                    // null value becomes 0, and any other type fails the cast and is wrapped by
                    // the catch below.
                    case JsonToken.Integer:
                        ValidateState(startTokenType, startProperty, reader);

                        var jsonInteger = reader.Value;
                        IConvertible convertibleInteger = jsonInteger != null ? jsonInteger as IConvertible ?? new ConvertibleBigInteger((BigInteger)jsonInteger) : 0;

                        deserialized = this.DeserializeNumber(ref currentValue, startProperty!, convertibleInteger, ref validator);

                        // In create mode a scalar is the whole value, so the read ends here with
                        // the hook's result.
                        if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        break;

                    // The double-specific hook goes first. For 1.5, DeserializeDouble(1.5) is
                    // tried, and only if it returns false does DeserializeNumber get 1.5 as an
                    // IConvertible.
                    case JsonToken.Float:
                        {
                            ValidateState(startTokenType, startProperty, reader);

                            var jsonFloat = reader.GetDouble();
                            deserialized = this.DeserializeDouble(ref currentValue, startProperty!, jsonFloat);

                            if (!deserialized)
                            {
                                deserialized = this.DeserializeNumber(ref currentValue, startProperty!, jsonFloat, ref validator);
                            }

                            if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        }
                        break;

                    case JsonToken.String:
                        {
                            ValidateState(startTokenType, startProperty, reader);

                            var jsonString = reader.GetString();

                            // Null or empty text skips the duration attempt and goes straight to
                            // DeserializeString.
                            if (string.IsNullOrEmpty(jsonString))
                            {
                                deserialized = this.DeserializeString(ref currentValue, startProperty!, jsonString!);
                            }
                            else
                            {
                                deserialized = this.TryDeserializeTimeSpan(ref currentValue, startProperty!, jsonString);
                            }

                            if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        }
                        break;

                    case JsonToken.Boolean:
                        {
                            ValidateState(startTokenType, startProperty, reader);

                            var jsonBoolean = reader.GetBoolean();
                            deserialized = this.DeserializeBool(ref currentValue, startProperty!, jsonBoolean);

                            if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        }
                        break;

                    case JsonToken.Null:

                        ValidateState(startTokenType, startProperty, reader);
                        
                        // With a serializer that ignores nulls, the token counts as handled and
                        // leaves the current value untouched. In create mode that returns the
                        // starting default.
                        if (serializer == null || serializer.NullValueHandling == NullValueHandling.Include)
                        {
                            deserialized = this.DeserializeNull(ref currentValue, startProperty!);
                        }
                        else
                        {
                            deserialized = true; // Do not throw an exception!
                        }

                        if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        break;

                    // Closing this call's object sets the end state. The check below then leaves
                    // the loop without reading further, so the reader stays on this end token.
                    case JsonToken.EndObject:

                        if (startTokenType != JsonToken.StartObject) { throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON object end token.", reader); }

                        startTokenType = JsonToken.EndObject;
                        break;

                    case JsonToken.EndArray:

                        if (startTokenType != JsonToken.StartArray) { throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON array end token.", reader); }

                        startTokenType = JsonToken.EndArray;
                        break;

                    // Date tokens appear only when the reader's date parsing produces them;
                    // otherwise dates arrive as strings.
                    case JsonToken.Date:
                        {
                            ValidateState(startTokenType, startProperty, reader);
                            
                            var jsonDate = reader.GetDateTime();
                            deserialized = this.DeserializeDateTime(ref currentValue, startProperty!, jsonDate);
                            
                            if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        }
                        break;

                    case JsonToken.Bytes:
                        {
                            ValidateState(startTokenType, startProperty, reader);

                            var jsonBytes = reader.GetBytesFromBase64();
                            deserialized = this.DeserializeBytes(ref currentValue, startProperty!, jsonBytes);

                            if (this._create) { return ReturnDeserialized(currentValue, deserialized, reader); }
                        }
                        break;

                    // Any other token, such as a comment, fails the read.
                    default: throw new JsonDeserializationException($"Deserializing JSON failed because of an unexpected JSON token: {tokenType}", reader);
                }

                // The break leaves the do loop itself, skipping the reader advance and the checks
                // after the try block.
                if (startTokenType == JsonToken.EndObject || startTokenType == JsonToken.EndArray) break;

                // Fallback for a declined scalar or nested value: DeserializeObject gets a chance
                // under the same property name, for example a string property that
                // DeserializeString declined.
                if (!deserialized)
                {
                    deserialized = this.DeserializeObject(ref currentValue, startProperty!, reader, serializer, ref validator);
                }
            }
            catch (JsonReaderException) { throw; }
            catch (Exception ex) { throw new JsonDeserializationException(startProperty == null ? $"Deserializing JSON failed because an error occurred while a new instance of type '{typeof(TRead)}' was created from a specified value." : $"Deserializing JSON failed because an error occurred while a specified value was deserialized to the property with the following name: {startProperty}", reader, ex); }

            // A single top-level value leaves the reader on its own token, like the end tokens above.
            var outerRead = (startTokenType == JsonToken.None && tokenType != JsonToken.None) || reader.Read();

            // A reader that holds no tokens at all would otherwise restart the None pass forever.
            if (!outerRead && tokenType == JsonToken.None) { throw new JsonDeserializationException("Deserializing JSON failed because of missing JSON data.", reader); }

            // The reader ran out before the container this call opened was closed.
            if (!outerRead && startTokenType != JsonToken.None)
            {
                throw new JsonDeserializationException(startTokenType == JsonToken.StartObject ? "Deserializing JSON failed because of a missing JSON object end token." : "Deserializing JSON failed because of a missing JSON array end token.", reader);
            }

            // Only a handled value token directly inside this call's object satisfies a required
            // name; PropertyName and None tokens do not. With required names {id, name} and input
            // {"id":1}, only name is left.
            if (deserialized)
            {
                if (propertyNames != null && startProperty != null && tokenType != JsonToken.None && tokenType != JsonToken.PropertyName && startTokenType == JsonToken.StartObject)
                {
                    propertyNames.Remove(startProperty);
                }
            }
            else
            {
                // The message names the property when one is known.
                throw new JsonDeserializationException(string.IsNullOrEmpty(startProperty) ? "Deserializing JSON failed because the current value was not deserialized to the value." : $"Deserializing JSON failed because the current value was not deserialized to the value of property '{startProperty}'.", reader);
            }
        }
        while (startTokenType == JsonToken.StartObject || startTokenType == JsonToken.StartArray || deserializing);

        // Runs only after the container closed or the top-level value was handled. A non-empty
        // message from the validator fails the whole read.
        if (validator != null)
        {
            var errorMessage = validator.Message;

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new JsonDeserializationException(errorMessage, reader);
            }
        }

        // Leftover names are joined with ", ", so the example above reports "name".
        if (propertyNames != null && propertyNames.Count > 0)
        {
            var missingProperties = string.Join(", ", propertyNames);
            throw new JsonDeserializationException($"Deserializing JSON failed because the following required properties have not been deserialized: {missingProperties}", reader);
        }

        return currentValue;
    }

    public sealed override void WriteJson(JsonWriter? writer, TRead value, JsonSerializer? serializer) => this.WriteJsonGeneric(writer, value, serializer);
}

/// <summary>
/// Shorthand for converters whose read and write types are the same.
/// </summary>
internal abstract class DirectJsonConverter<T> : DirectJsonConverter<T, T>
{
    protected DirectJsonConverter(JsonType jsonType, IEqualityComparer<T> comparer, bool create) : base(jsonType, comparer, create) { }

    protected DirectJsonConverter(JsonType jsonType) : base(jsonType) { }
}

/// <summary>
/// Runs in create mode with default as its start, so each read yields one value built by a
/// CreateFrom method. The defaults throw NotImplementedException, which ReadJson wraps in a
/// JsonDeserializationException naming the type.
/// </summary>
internal abstract class DirectJsonCreator<T> : DirectJsonConverter<T>
{
    protected DirectJsonCreator(JsonType jsonType) : base(jsonType, EqualityComparer<T>.Default, true) { }

    protected sealed override T ExistingValue => default!;

    /// <summary>
    /// Receives the reader on the StartObject token and must read the object itself. ReadJson
    /// returns right after this call, so the reader stays wherever this method leaves it.
    /// </summary>
    protected virtual T CreateFromObject(JsonReader? reader, JsonSerializer? serializer) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an object is not implemented."); }

    protected virtual T CreateFromArray(JsonReader? reader, JsonSerializer? serializer) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an array is not implemented."); }

    protected virtual T CreateFromBool(bool value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a boolean value is not implemented."); }

    /// <summary>
    /// Receives only integers, as a long or a ConvertibleBigInteger. In create mode, floats stop at
    /// CreateFromDouble, because DeserializeDouble here either succeeds or throws and never falls
    /// through to the number hook.
    /// </summary>
    protected virtual T CreateFromNumber(IConvertible value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an integer is not implemented."); }

    protected virtual T CreateFromDouble(double value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a double-precision floating-point number is not implemented."); }

    /// <summary>
    /// Strings starting with 'P' that parse as durations go to CreateFromTimeSpan instead. Its
    /// default NotImplementedException is not a FormatException, so such a string fails the read
    /// rather than reaching this method.
    /// </summary>
    protected virtual T CreateFromString(string value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a string is not implemented."); }

    protected virtual T CreateFromDateTime(DateTime value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a date time value is not implemented."); }

    protected virtual T CreateFromTimeSpan(TimeSpan value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a time span value is not implemented."); }

    protected virtual T CreateFromBytes(byte[] value) { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from an array of bytes is not implemented."); }

    /// <summary>
    /// Reached only with no serializer or with NullValueHandling.Include; otherwise an ignored null
    /// returns default.
    /// </summary>
    protected virtual T CreateFromNull() { throw new NotImplementedException($"Creating an instance of type '{typeof(T)}' from a null value is not implemented."); }

    /// <summary>
    /// Every sealed hook below accepts only a null property name, as given at top level in create
    /// mode. Any name throws ArgumentException, which ReadJson wraps.
    /// </summary>
    protected sealed override bool DeserializeObject(ref T existingValue, string propertyName, JsonReader reader, JsonSerializer? serializer, ref IDirectJsonValidator? validator)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromObject(reader, serializer);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeArray(ref T existingValue, string propertyName, JsonReader reader, JsonSerializer? serializer)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromArray(reader, serializer);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeBool(ref T existingValue, string propertyName, bool value)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromBool(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeNumber(ref T existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromNumber(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeDouble(ref T existingValue, string propertyName, double value)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromDouble(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeString(ref T existingValue, string propertyName, string value)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromString(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeDateTime(ref T existingValue, string propertyName, DateTime value)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromDateTime(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeTimeSpan(ref T existingValue, string propertyName, TimeSpan value)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromTimeSpan(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeBytes(ref T existingValue, string propertyName, byte[] value)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromBytes(value);
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    protected sealed override bool DeserializeNull(ref T existingValue, string propertyName)
    {
        if (propertyName == null)
        {
            existingValue = this.CreateFromNull();
            return true;
        }

        throw new ArgumentException("The property name must be null or empty.", nameof(propertyName));
    }

    /// <summary>
    /// Reached from ReadJsonGeneric with the sealed default ExistingValue, so the read always runs
    /// without an existing value. A non-default value is rejected.
    /// </summary>
    protected sealed override T ReadJson(JsonReader reader, T existingValue, JsonSerializer? serializer)
    {
        if (this.Comparer.Equals(existingValue, default!))
        {
            return this.ReadJson(reader, typeof(T), existingValue, false, serializer);
        }

        throw new ArgumentException("The existing value must be the default value.", nameof(existingValue));
    }
}
