using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Xml;
using Newtonsoft.Json;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Standard.Extensions;
using Internals.Synchronization.Properties;
using System.Collections.Generic;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;

namespace Internals.Json.Newtonsoft.Converters
{
  /// <summary>
  /// Base converter that walks the reader token by token and hands each value to a typed
  /// Deserialize hook, tracking whether it is inside an object or array. TRead must derive from
  /// TWrite, so any value read can be written back through WriteJsonGeneric.
  /// </summary>
  internal abstract class DirectJsonConverter<TRead, TWrite> : JsonConverter<TRead>, IDirectJsonConverter, IDirectJsonConverterReader<TRead>
    where TRead : TWrite
  {
    /// <summary>
    /// When set, the first value token (or the root object or array) is handed straight to the hook
    /// and its result is returned, instead of populating an existing value.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool _create = false;

    /// <summary>
    /// Set only for JsonType.Array, so WriteJsonGeneric wraps the serialized content in array start
    /// and end tokens.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool _useArrays = false;

    /// <summary>
    /// Set only for JsonType.Object, so WriteJsonGeneric wraps the serialized content in object
    /// start and end tokens.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool _useObjects = false;

    /// <summary>
    /// Serializes the values of the specified value to the specified JSON writer.
    /// </summary>
    /// <param name="writer">The JSON writer to write to.</param>
    /// <param name="value">The current JSON value to serialize.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON writer.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON object start token.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON array start token.</exception>
    protected abstract void Serialize(JsonWriter writer, TWrite value, JsonSerializer serializer);

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectJsonConverter{T}"/> class.
    /// </summary>
    /// <param name="jsonType">The possible types of JSON the converter will deserialize.</param>
    /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> implementation to determine if <typeparamref name="TRead"/> has been specified.</param>
    /// <param name="create">A value indicating whether the converter enables support for converters of types with no default constructor to be created.</param>
    /// <exception cref="ArgumentException">JSON type cannot be '{<paramref name="jsonType"/>}'.</exception>
    internal DirectJsonConverter(JsonType jsonType, IEqualityComparer<TRead> comparer, bool create = false)
      : base()
    {
      // None would leave the converter with no token shape to accept, so it is rejected up front.
      if (jsonType == JsonType.None)
      {
        throw new ArgumentException(string.Format("JSON type cannot be '{0}'.", jsonType), "jsonType");
      }

      // Any Simple bit wins, even when Object or Array is also set, and Serialize then writes the
      // value with no wrapping tokens. A combination without Simple that is neither exactly Object
      // nor exactly Array leaves both flags false as well.
      if (jsonType.HasFlag(JsonType.Simple))
      {
        _useObjects = false;
        _useArrays = false;
      }
      else if (jsonType == JsonType.Object)
      {
        _useObjects = true;
        _useArrays = false;
      }
      else if (jsonType == JsonType.Array)
      {
        _useObjects = false;
        _useArrays = true;
      }

      // The comparer decides whether an existing value counts as present, so it must not be null.
      Comparer = comparer ?? throw new ArgumentNullException("comparer");
      _create = create;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectJsonConverter{T}"/> class.
    /// </summary>
    /// <param name="jsonType">The possible types of JSON the converter will deserialize.</param>
    /// <exception cref="ArgumentException">JSON type cannot be '{<paramref name="jsonType"/>}'.</exception>
    protected DirectJsonConverter(JsonType jsonType)
      : this(jsonType, EqualityComparer<TRead>.Default)
    {
    }

    /// <summary>
    /// Gets the existing value that has been populated. Is <see langword="null"/> if <see cref="EqualityComparer{T}.Default"/> returns <see langword="true"/>.
    /// </summary>
    protected virtual TRead ExistingValue => default;

    /// <summary>
    /// Gets the <see cref="IDirectJsonValidator"/> implementation that determines if validation is required.
    /// </summary>
    protected virtual IDirectJsonValidator Validator => null;

    /// <summary>
    /// Gets the <see cref="HashSet{T}"/> of required property names.
    /// </summary>
    /// <remarks>
    /// Do not use this member to read JSON from more than one thread.
    /// </remarks>
    protected virtual HashSet<string> PropertyNames => null;

    /// <summary>
    /// Gets the <see cref="IEqualityComparer{T}"/> implementation to determine if <typeparamref name="TRead"/> has been specified.
    /// </summary>
    protected IEqualityComparer<TRead> Comparer { get; }

    /// <summary>
    /// Reads the values from the specified JSON reader.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Deserializing JSON failed because of an invalid JSON reader.</exception>
    public object ReadJson(JsonReader reader, JsonSerializer serializer)
      => ReadJsonGeneric(reader, serializer);

    /// <summary>
    /// Reads the values from the specified JSON reader.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Deserializing JSON failed because of an invalid JSON reader.</exception>
    public TRead ReadJsonGeneric(JsonReader reader, JsonSerializer serializer)
      => ReadJson(reader, ExistingValue, serializer);

    /// <summary>
    /// Serializes the values of the specified value to the specified JSON writer.
    /// </summary>
    /// <param name="writer">The JSON writer to write to.</param>
    /// <param name="value">The current JSON value to serialize.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON writer.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON object start token.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON array start token.</exception>
    public void WriteJsonGeneric(JsonWriter writer, TWrite value, JsonSerializer serializer)
    {
      // This is wrapped in a JsonSerializationException so that callers only need to catch JSON
      // exceptions.
      if (writer == null)
      {
        throw new JsonSerializationException("Serializing JSON failed because of an invalid JSON writer.", new ArgumentNullException("writer"));
      }

      // Null is always written as a JSON null and Serialize is never called with null, whatever
      // the JSON type.
      if (value == null)
      {
        writer.WriteNull();
      }
      else if (_useObjects)
      {
        writer.WriteStartObject();
        // Serialize writes only the content; the object start and end tokens around it belong to
        // this method.
        Serialize(writer, value, serializer);
        writer.WriteEndObject();
      }
      else if (_useArrays)
      {
        writer.WriteStartArray();
        // Serialize writes only the items; the array start and end tokens around it belong to this
        // method.
        Serialize(writer, value, serializer);
        writer.WriteEndArray();
      }
      else
      {
        Serialize(writer, value, serializer);
      }
    }

    /// <summary>
    /// Checks that a value token may appear in the current state. At the top level it is allowed
    /// only with no pending property name, inside an object only after a property name, and inside
    /// an array at any time. Any other state throws.
    /// </summary>
    private static void ValidateState(JsonToken startTokenType, string propertyName, JsonReader reader)
    {
      if (startTokenType == JsonToken.None)
      {
        // At the top level a pending property name means a value came after a property name with
        // no object around it.
        if (propertyName != null)
        {
          throw new JsonDeserializationException("Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: " + propertyName, reader);
        }
      }
      else if (startTokenType == JsonToken.StartObject)
      {
        if (propertyName == null)
        {
          throw new JsonDeserializationException("Deserializing JSON failed because of a missing property name or an unexpected JSON object start token.", reader);
        }
      }
      else if (startTokenType != JsonToken.StartArray)
      {
        throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON token: " + startTokenType, reader);
      }
    }

    /// <summary>
    /// In create mode every value token must produce the result, so a hook that returns false is an
    /// error here rather than a fallback.
    /// </summary>
    private static TRead ReturnDeserialized(TRead existingValue, bool deserialized, JsonReader reader)
    {
      if (deserialized)
      {
        return existingValue;
      }
      else
      {
        throw new JsonDeserializationException("Deserializing JSON failed because the current value was not deserialized to the existing value.", reader);
      }
    }

    /// <summary>
    /// A string is tried as an ISO 8601 duration only when it starts with 'P'. If XmlConvert
    /// rejects it, or DeserializeTimeSpan returns false, the same string falls back to
    /// DeserializeString. For example, "PT1M30S" parses to 1 minute 30 seconds, while "Park"
    /// reaches DeserializeString.
    /// </summary>
    private bool TryDeserializeTimeSpan(ref TRead existingValue, string propertyName, string value)
    {
      // Check if the JSON string value represents an ISO 8601 duration
      if (value.StartsWith('P'))
      {
        // FormatException is swallowed on purpose so that text which merely starts with 'P' is
        // still accepted as a plain string.
        try
        {
          // Try to parse the string using ISO 8601 duration conversion
          if (DeserializeTimeSpan(ref existingValue, propertyName, XmlConvert.ToTimeSpan(value)))
          {
            return true;
          }
        }
        catch (FormatException)
        {
          // Do nothing
        }
      }

      // Deserialize the string value
      return DeserializeString(ref existingValue, propertyName, value);
    }

    /// <summary>
    /// Converts the specified string representation of a date and time to its
    /// <see cref="DateTime"/> equivalent.
    /// </summary>
    /// <param name="value">A string that contains the date and time to convert.</param>
    /// <param name="result">
    /// When this method returns, contains the <see cref="DateTime"/> value equivalent to
    /// the date and time contained in <paramref name="value"/>, if the conversion succeeded,
    /// or <see cref="DateTime.MinValue"/> if the conversion failed. This parameter is
    /// passed uninitialized; any value originally supplied in
    /// <paramref name="result"/> will be overwritten.
    /// </param>
    /// <returns>
    /// <para><see langword="true"/> if <paramref name="value"/> was converted successfully; otherwise, <see langword="false"/>.</para>
    /// </returns>
    protected static bool TryParseDateTime(string value, out DateTime result) 
      => DateTime.TryParse(
        value, 
        global::System.Globalization.CultureInfo.InvariantCulture, 
        global::System.Globalization.DateTimeStyles.RoundtripKind, 
        out result);

    /// <summary>
    /// Deserializes the values of the current JSON object token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON object property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON object token, if any.</param>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <param name="validator">The <see cref="IDirectJsonValidator"/> implementation that determines if validation is required.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null"/>.</exception>
    protected virtual bool DeserializeObject(ref TRead existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON array token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON array property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON array token, if any.</param>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null"/>.</exception>
    protected virtual bool DeserializeArray(ref TRead existingValue, string propertyName, JsonReader reader, JsonSerializer serializer) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON bool token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON bool property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON bool token, if any.</param>
    /// <param name="value">The bool value of the current JSON bool property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeBool(ref TRead existingValue, string propertyName, bool value) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON integer token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON integer property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON integer token, if any.</param>
    /// <param name="value">The integer value of the current JSON integer property name token.</param>
    /// <param name="validator">The <see cref="IDirectJsonValidator"/> implementation that determines if validation is required.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeNumber(ref TRead existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON double token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON double property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON double token, if any.</param>
    /// <param name="value">The double value of the current JSON double property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <remarks>
    /// If this method returns <see langword="false"/>, <see cref="DeserializeNumber"/> is evaluated to deserialize the value of the current JSON property name token.
    /// </remarks>
    protected virtual bool DeserializeDouble(ref TRead existingValue, string propertyName, double value) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON string token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON string property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON string token, if any.</param>
    /// <param name="value">The string value of the current JSON string property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeString(ref TRead existingValue, string propertyName, string value) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON <see cref="DateTime"/> token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON <see cref="DateTime"/> property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON <see cref="DateTime"/> token, if any.</param>
    /// <param name="value">The <see cref="DateTime"/> value of the current JSON <see cref="DateTime"/> property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeDateTime(ref TRead existingValue, string propertyName, DateTime value) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON <see cref="TimeSpan"/> token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON <see cref="TimeSpan"/> property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON <see cref="TimeSpan"/> token, if any.</param>
    /// <param name="value">The <see cref="TimeSpan"/> value of the current JSON <see cref="TimeSpan"/> property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeTimeSpan(ref TRead existingValue, string propertyName, TimeSpan value) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON byte array token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON byte array property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON byte array token, if any.</param>
    /// <param name="value">The byte array of the current JSON byte array property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeBytes(ref TRead existingValue, string propertyName, byte[] value) 
      => false;

    /// <summary>
    /// Deserializes the values of the current JSON null token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON null property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON null token, if any.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected virtual bool DeserializeNull(ref TRead existingValue, string propertyName) 
      => false;

    /// <summary>
    /// Reads the values from the specified JSON reader.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="existingValue">The current value to be updated.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Deserializing JSON failed because of an invalid JSON reader.</exception>
    protected virtual TRead ReadJson(JsonReader reader, TRead existingValue, JsonSerializer serializer)
    {
      // A value equal to default under Comparer counts as absent. For a present value its runtime
      // type, rather than TRead, is passed on.
      var hasExistingValue = !Comparer.Equals(existingValue, default);
      // The hasExistingValue flag computed here must match the checks in the sealed overload, or
      // that overload throws.
      return ReadJson(reader, hasExistingValue ? existingValue.GetType() : typeof(TRead), existingValue, hasExistingValue, serializer);
    }

    /// <summary>
    /// Reads the values from the specified JSON reader.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="objectType">The type of the current JSON value to read.</param>
    /// <param name="existingValue">The current value to be updated.</param>
    /// <param name="hasExistingValue">A value indicating whether the current value exists and was specified.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Deserializing JSON failed because of an invalid JSON reader.</exception>
    [SuppressMessage("Style", "IDE0045:Bedingten Operator in If-Anweisung konvertieren", Justification = "Better readability and debugging.")]
    public sealed override TRead ReadJson(JsonReader reader, Type objectType, TRead existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      // Check if the current JSON value exists
      if (reader == null)
      {
        // Reader exceptions are wrapped so that callers see a JsonDeserializationException.
        throw new JsonDeserializationException("Deserializing JSON failed because of an invalid JSON reader.", new ArgumentNullException("reader"));
      }

      // Check if the specified value exists
      TRead result;
      // A present value is populated in place. An absent one must equal default and is replaced by
      // ExistingValue, or by default in create mode, where the hook supplies the result.
      if (hasExistingValue)
      {
        // Check if the current json value exists
        if (existingValue == null)
        {
          // The caller said a value exists, but the value is null.
          throw new JsonDeserializationException("Deserializing JSON failed because the existing value should have a value but is null.", reader, new ArgumentNullException("existingValue"));
        }

        // Use the specified value
        result = existingValue;
      }
      else
      {
        // Check if a default value is required to be replaced
        if (!Comparer.Equals(existingValue, default(TRead)))
        {
          // The caller said no value exists, but the value passed is not default under Comparer.
          throw new JsonDeserializationException("Deserializing JSON failed because the existing value should not have a value but is not null.", reader, new ArgumentException("The existing value must be null.", "existingValue"));
        }

        // Check if a default value can be created
        result = _create
          ? default
          : ExistingValue;
      }

      // Get the current JSON validation object if implemented, otherwise null
      var validator = Validator;

      // Get the current set of required JSON properties
      var requiredProperties = PropertyNames;

      // Read while the JSON object has not been parsed
      var documentNotCompleted = new AutoResetProperty<bool>();

      // Preset the start JSON object or array token
      var startTokenType = JsonToken.None;

      // Preset the current JSON object property name token
      string propertyName = null;

      // Loop invariant: startTokenType is None before the root start token, StartObject or
      // StartArray while inside the root, and EndObject or EndArray once the root has closed,
      // which ends the loop. propertyName keeps the last property name read and is not cleared
      // after its value.
      do
      {
        // Get the current JSON object token
        var readToken = reader.TokenType;
        // A token that no hook accepts falls through to DeserializeObject below, and fails after
        // reading if that also returns false.
        var tokenDeserialized = false;

        // Try to deserialize the JSON value
        try
        {
          // Nested objects and arrays are not walked here. Once the root is open they go to
          // DeserializeObject or DeserializeArray, which must consume them from the reader.
          switch (readToken)
          {
            // A reader that has not started yet reports None. Setting the auto-reset flag keeps
            // the loop going for one extra pass, so that Read can move onto the first real token.
            case JsonToken.None:
            {
              // Set the JSON object to be parsed
              documentNotCompleted.SetValue(true);

              // Assume that the current JSON token has been deserialized
              tokenDeserialized = true;

              // Ending this case here skips the end-of-document check below, so the first Read
              // happens before any value is examined.
              break;
            }
            // The first StartObject with no pending property name opens the root. Any later
            // StartObject is a nested value that is delegated to DeserializeObject.
            case JsonToken.StartObject:
            {
              // Handle the current JSON object token
              if (startTokenType != JsonToken.None)
              {
                // Check if the start JSON object token is missing
                ValidateState(startTokenType, propertyName, reader);

                // Deserialize the current JSON object token
                tokenDeserialized = DeserializeObject(ref result, propertyName, reader, serializer, ref validator);
              }
              else if (propertyName == null) // Start of the JSON object
              {
                // Check if a JSON value needs to be created
                if (_create)
                {
                  // Assume the JSON object token has been deserialized
                  if (DeserializeObject(ref result, null, reader, serializer, ref validator))
                  {
                    // In create mode the hook has consumed the whole object, so the result is
                    // returned at once without the required-property or validator checks below.
                    return result;
                  }

                  // In create mode a hook that returns false leaves no result to return, so this
                  // is fatal.
                  throw new JsonDeserializationException("Deserializing JSON failed because the current object was not deserialized to the value.", reader);
                }

                // Set the start JSON document token
                startTokenType = JsonToken.StartObject;

                // Assume the JSON object token has been deserialized
                tokenDeserialized = true;
              } // Deserializing the current value failed because of a missing or an unexpected property name
              else
              {
                // A property name seen before the root was opened cannot happen through normal
                // token order, so it is treated as corrupt ordering.
                throw new JsonDeserializationException("Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: " + propertyName, reader);
              }

              break;
            }
            // This follows the same rules as StartObject: the root array is opened here, and
            // nested arrays are handed to DeserializeArray.
            case JsonToken.StartArray:
            {
              // Handle the current JSON array token
              if (startTokenType != JsonToken.None)
              {
                // Check if the start JSON object token is missing
                if (startTokenType == JsonToken.StartObject)
                {
                  // Inside an object, an array can only appear as the value of a property.
                  if (propertyName == null)
                  {
                    // An array inside an object with no property name before it has no property to
                    // belong to.
                    throw new JsonDeserializationException("Deserializing JSON failed because of a missing property name or an unexpected JSON array start token.", reader);
                  }
                }
                else if (startTokenType != JsonToken.StartArray)
                {
                  // No array is accepted once the root has closed.
                  throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON token: " + startTokenType, reader);
                }

                // Deserialize the current JSON array token
                tokenDeserialized = DeserializeArray(ref result, propertyName, reader, serializer);
              }
              else if (propertyName == null)
              {
                // Check if a JSON value needs to be created
                if (_create)
                {
                  // Assume the JSON array token has been deserialized
                  if (DeserializeArray(ref result, null, reader, serializer))
                  {
                    // In create mode DeserializeArray has read the whole array, so the result is
                    // returned here.
                    return result;
                  }

                  // In create mode a hook that returns false leaves no result to return, so this
                  // is fatal.
                  throw new JsonDeserializationException("Deserializing JSON failed because the current array was not deserialized to the value.", reader);
                }

                // Set the start JSON document token
                startTokenType = JsonToken.StartArray;

                // Assume the JSON array token has been deserialized
                tokenDeserialized = true;
              } // Deserializing the current value failed because of a missing or an unexpected property name
              else
              {
                // A property name seen before the root was opened cannot happen through normal
                // token order, so it is treated as corrupt ordering.
                throw new JsonDeserializationException("Deserializing JSON failed because of an invalid order of JSON tokens after the property with the following name: " + propertyName, reader);
              }

              break;
            }
            // Property names are accepted only directly inside the root object. Arrays and the top
            // level cannot contain them.
            case JsonToken.PropertyName:
            {
              // Handle the current JSON object property name token
              if (startTokenType != JsonToken.StartObject)
              {
                // A property name outside the root object means the object start token is missing.
                throw new JsonDeserializationException("Deserializing JSON failed because of a missing JSON object start token.", reader);
              }

              // Store the current JSON object property name
              propertyName = reader.GetString()
                ?? throw new JsonDeserializationException("Deserializing JSON failed because of an invalid property name.", reader);

              // Assume the JSON property token has been deserialized
              tokenDeserialized = true;
              break;
            }
            // In create mode a root-level integer produces the result directly. Otherwise it fills
            // the property named last or adds an array item.
            case JsonToken.Integer:
            {
              // Check if the start JSON object token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Handle the current JSON integer value token
              var value = reader.Value;
              // Json.NET reports an integer too large for long as a BigInteger, which is not
              // IConvertible, so it is wrapped. A null value is mapped to 0.
              var number = value != null
                ? value as IConvertible ?? new ConvertibleBigInteger((BigInteger)value)
                : (IConvertible)0;

              // Deserialize the current JSON integer value token
              tokenDeserialized = DeserializeNumber(ref result, propertyName, number, ref validator);

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first integer token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              // In create mode the hook must succeed here, because ReturnDeserialized throws on
              // false.
              break;
            }
            // A float tries DeserializeDouble first and falls back to DeserializeNumber with the
            // double boxed as IConvertible.
            case JsonToken.Float:
            {
              // Check if the start JSON object token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Handle the current JSON floating-point value token
              var value = reader.GetDouble();

              // Deserialize the current JSON floating-point value token
              tokenDeserialized = DeserializeDouble(ref result, propertyName, value);

              // Check if the floating-point value has not been deserialized
              if (!tokenDeserialized)
              {
                // Hooks that only implement the number path still receive floating-point input
                // through this fallback.
                tokenDeserialized = DeserializeNumber(ref result, propertyName, value, ref validator);
              }

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first float token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              break;
            }
            // Null or empty strings are never parsed as durations. Other strings follow the
            // serializer's duration settings. A plain JsonSerializer always uses the ISO 8601
            // attempt.
            case JsonToken.String:
            {
              // Check if the start JSON object token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Get the string value of the current JSON string value token
              var value = reader.GetString();

              // Check if the text is null or empty
              if (string.IsNullOrEmpty(value))
              {
                // An empty string cannot be a duration, so it goes straight to the string hook.
                tokenDeserialized = DeserializeString(ref result, propertyName, value);
              }
              // Check if the specified duration handling must be respected
              else if (serializer is TcHmiJsonSerializer tcHmiJsonSerializer)
              {
                // Check the specified duration parse handling
                switch (tcHmiJsonSerializer.DurationParseHandling)
                {
                  // No duration parsing allowed
                  case DurationParseHandling.None:
                  {
                    // Deserialize the current JSON integer value token
                    tokenDeserialized = DeserializeString(ref result, propertyName, value);
                    // With duration parsing off, strings are passed on unchanged even if they look
                    // like durations.
                    break;
                  }
                  // Duration may be parsed
                  case DurationParseHandling.TimeSpan:
                  {
                    // Check the specified duration format handling
                    switch (tcHmiJsonSerializer.DurationFormatHandling)
                    {
                      // The expected duration format is specified as a ISO8601 duration format
                      case DurationFormatHandling.IsoDurationFormat:
                      {
                        // Try to parse the duration in ISO8601 duration format and deserialize the result or deserialize as a string
                        tokenDeserialized = TryDeserializeTimeSpan(ref result, propertyName, value);
                        // An unparsable string still falls back to DeserializeString, so it is not
                        // rejected here.
                        break;
                      }
                      // The expected duration format is specified as a Microsoft duration format
                      case DurationFormatHandling.MicrosoftDurationFormat:
                      {
                        // Without a format string the culture-aware TimeSpan.TryParse is used.
                        // With one, TryParseExact must match it exactly, for example "hh\:mm"
                        // accepts "01:30" as 1 hour 30 minutes. A failure in either case falls
                        // back to the string hook.
                        var durationFormatString = tcHmiJsonSerializer.DurationFormatString;

                        // Check if a duration format string is specified
                        tokenDeserialized = string.IsNullOrEmpty(durationFormatString)
                          // No conversion format string specified, parse with default format string
                          ? (TimeSpan.TryParse(value, serializer.Culture, out var timeSpan) 
                            // Try to parse the duration in Microsoft duration format and deserialize the result or deserialize as a string
                            ? DeserializeTimeSpan(ref result, propertyName, timeSpan) 
                            // Deserialize the string value
                            : DeserializeString(ref result, propertyName, value))
                          // Use of a specific duration format string required
                          : (TimeSpan.TryParseExact(value, durationFormatString, serializer.Culture, out var timeSpanExact)
                            // Try to parse the duration in specified duration format and deserialize the result or deserialize as a string
                            ? DeserializeTimeSpan(ref result, propertyName, timeSpanExact) 
                            // Deserialize the string value
                            : DeserializeString(ref result, propertyName, value));

                        // Both parse attempts are culture-aware through serializer.Culture, so the
                        // same text can parse differently under another culture.
                        break;
                      }
                      // The specified duration format handling is unknown
                      default:
                      {
                        // This is thrown inside the try block, so the catch below wraps it
                        // together with the property name.
                        throw new ArgumentException("The specified duration format handling is unknown.", "serializer");
                      }
                    }
                    // Every inner format case either breaks or throws, so only a handled format
                    // reaches this point.
                    break;
                  }
                  // The specified duration parse handling is unknown
                  default:
                  {
                    // This is thrown inside the try block, so the catch below wraps it together
                    // with the property name.
                    throw new ArgumentException("The specified duration parse handling is unknown.", "serializer");
                  }
                }
              }
              else
              {
                // Deserialize the current JSON string value token
                tokenDeserialized = TryDeserializeTimeSpan(ref result, propertyName, value);
              }

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first string token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              break;
            }
            // A boolean is checked against the current state, then given to the bool hook.
            case JsonToken.Boolean:
            {
              // Check if the start JSON object token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Get the bool value of the current JSON bool value token
              var value = reader.GetBoolean();

              // Deserialize the current JSON bool value token
              tokenDeserialized = DeserializeBool(ref result, propertyName, value);

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first boolean token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              break;
            }
            // Nulls go to the hook only when no serializer is given or when it includes nulls.
            // Otherwise they are skipped but still counted as read, so a required property set to
            // null is satisfied.
            case JsonToken.Null:
            {
              // Check if the start JSON document token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Deserialize the current JSON null value token
              if (serializer == null || serializer.NullValueHandling == NullValueHandling.Include)
              {
                // DeserializeNull runs only when nulls are included, or when no serializer is
                // passed.
                tokenDeserialized = DeserializeNull(ref result, propertyName);
              } // Skip the current JSON null value token
              else
              {
                // A skipped null still counts as read, so the loop does not fail on it.
                tokenDeserialized = true;
              }

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first null token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              break;
            }
            // Only the root object's end is handled here, because nested objects are consumed by
            // the hooks.
            case JsonToken.EndObject:
            {
              // Check if the start JSON object token is missing
              if (startTokenType != JsonToken.StartObject)
              {
                // An object end with no matching root object start means the token order is
                // broken.
                throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON object end token.", reader);
              }

              // Set and deserialize the current JSON object end token
              startTokenType = JsonToken.EndObject;
              // This leaves tokenDeserialized false, but the loop exits before that is checked.
              break;
            }
            // Only the root array's end is handled here, because nested arrays are consumed by the
            // hooks.
            case JsonToken.EndArray:
            {
              // Check if the start JSON array token is missing
              if (startTokenType != JsonToken.StartArray)
              {
                // An array end with no matching root array start means the token order is broken.
                throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON array end token.", reader);
              }

              // Set and deserialize the current JSON array end token
              startTokenType = JsonToken.EndArray;
              // Like EndObject, the root end stops the loop before the failure check.
              break;
            }
            // A date token appears only when the reader's DateParseHandling is active; otherwise
            // dates arrive as strings.
            case JsonToken.Date:
            {
              // Check if the start JSON document token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Deserialize the current JSON date time token
              var value = reader.GetDateTime();
              // A date token is handed to the DateTime hook after the state check.
              tokenDeserialized = DeserializeDateTime(ref result, propertyName, value);

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first date token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              break;
            }
            // Byte values are read through the reader's base64 helper.
            case JsonToken.Bytes:
            {
              // Check if the start JSON document token is missing
              ValidateState(startTokenType, propertyName, reader);

              // Deserialize the current JSON byte array token
              var value = reader.GetBytesFromBase64();
              // The decoded bytes are handed to the bytes hook after the state check.
              tokenDeserialized = DeserializeBytes(ref result, propertyName, value);

              // Check if a JSON value needs to be created
              if (_create)
              {
                // In create mode the first bytes token is the whole value, so the result is
                // returned here.
                return ReturnDeserialized(result, tokenDeserialized, reader);
              }

              break;
            }
            // Comments, raw values, constructors and other tokens are not supported.
            default:
            {
              // This is thrown inside the try block, so the catch below wraps it together with the
              // property name.
              throw new JsonDeserializationException("Deserializing JSON failed because of an unexpected JSON token: " + readToken, reader);
            }
          }

          // Check if the JSON document has been parsed
          if (startTokenType == JsonToken.EndObject || startTokenType == JsonToken.EndArray)
          {
            // After the root end token the loop stops without calling Read, leaving the reader on
            // that end token as Json.NET converters expect.
            break;
          }

          // Check if the JSON document has not been parsed
          if (!tokenDeserialized)
          {
            // Deserialize the current JSON token
            tokenDeserialized = DeserializeObject(ref result, propertyName, reader, serializer, ref validator);
          }
        }
        catch (JsonReaderException)
        {
          // Reader errors are rethrown unchanged so that their line and position information is
          // kept.
          throw;
        }
        catch (Exception exception)
        {
          // Every other failure, including the ones this method throws, is wrapped with the type
          // being created or the property name being filled.
          throw new JsonDeserializationException(propertyName == null
            ? string.Format("Deserializing JSON failed because an error occurred while a new instance of type '{0}' was created from a specified value.", typeof(TRead))
            : "Deserializing JSON failed because an error occurred while a specified value was deserialized to the property with the following name: " + propertyName, 
            reader, 
            exception);
        }

        // Move to the next token in the JSON sequence unless a single top-level value has been
        // handled, and assert that we read what we expected
        var read = (startTokenType == JsonToken.None && readToken != JsonToken.None) || reader.Read();

        // Check if the reader holds no JSON tokens at all
        if (!read && readToken == JsonToken.None)
        {
          throw new JsonDeserializationException("Deserializing JSON failed because of missing JSON data.", reader);
        }

        // Check if we failed to read
        if (!read && startTokenType != JsonToken.None)
        {
          // Running out of input while the root is still open means its end token is missing.
          throw new JsonDeserializationException(startTokenType == JsonToken.StartObject
            ? "Deserializing JSON failed because of a missing JSON object end token."
            : "Deserializing JSON failed because of a missing JSON array end token.", reader);
        }

        // Check if a value has been deserialized
        if (tokenDeserialized)
        {
          // Check if a value that has not been handled is required
          if (requiredProperties != null && propertyName != null && readToken != JsonToken.None && readToken != JsonToken.PropertyName && startTokenType == JsonToken.StartObject)
          {
            // A property counts as supplied once a value token for it has been accepted inside the
            // root object. For example, with the names {"a","b"} and input {"a":1}, "b" remains
            // and is reported below.
            requiredProperties.Remove(propertyName);
          }
        }
        else
        {
          // No hook accepted the token, so deserialization stops here.
          throw new JsonDeserializationException(string.IsNullOrEmpty(propertyName)
            ? "Deserializing JSON failed because the current value was not deserialized to the value."
            : "Deserializing JSON failed because the current value was not deserialized to the value of property '" + propertyName + "'.",
            reader);
        }

        // Check if we are inside a JSON object or array
      } while (startTokenType == JsonToken.StartObject || startTokenType == JsonToken.StartArray || documentNotCompleted);

      // Check if a validation error is required
      if (validator != null)
      {
        // The validator is checked only after the whole document has been read, so it sees every
        // property before reporting.
        var propertyValidationError = validator.Message;
        if (!string.IsNullOrEmpty(propertyValidationError))
        {
          // Any non-empty validator message becomes the exception text as it is.
          throw new JsonDeserializationException(propertyValidationError, reader);
        }
      }

      // Check if required JSON properties are missing
      if (requiredProperties != null && requiredProperties.Count > 0)
      {
        // The required-property check happens after validation, so a validator message takes
        // precedence over missing names.
        throw new JsonDeserializationException("Deserializing JSON failed because the following required properties have not been deserialized: " + string.Join(", ", requiredProperties), reader);
      }

      // Return the deserialized value
      return result;
    }

    /// <summary>
    /// Serializes the values of the specified value to the specified JSON writer.
    /// </summary>
    /// <param name="writer">The JSON writer to write to.</param>
    /// <param name="value">The current JSON value to serialize.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON writer.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON object start token.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON array start token.</exception>
    public sealed override void WriteJson(JsonWriter writer, TRead value, JsonSerializer serializer) 
      => WriteJsonGeneric(writer, value, serializer);
  }

  /// <summary>
  /// Defines methods to deserialize JSON with the built-in core converter.
  /// </summary>
  /// <typeparam name="T">Class that inherits from <see cref="JsonConverter{T}"/>.</typeparam>
  internal abstract class DirectJsonConverter<T> : DirectJsonConverter<T, T>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectJsonConverter{T}"/> class.
    /// </summary>
    /// <param name="jsonType">The possible types of JSON the converter will deserialize.</param>
    /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> implementation to determine if <typeparamref name="T"/> has been specified.</param>
    /// <param name="create">A value indicating whether the converter enables support for converters of types with no default constructor to be created.</param>
    /// <exception cref="ArgumentException">JSON type cannot be '{<paramref name="jsonType"/>}'.</exception>
    protected DirectJsonConverter(JsonType jsonType, IEqualityComparer<T> comparer, bool create)
      : base(jsonType, comparer, create)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectJsonConverter{T}"/> class.
    /// </summary>
    /// <param name="jsonType">The possible types of JSON the converter will deserialize.</param>
    /// <exception cref="ArgumentException">JSON type cannot be '{<paramref name="jsonType"/>}'.</exception>
    protected DirectJsonConverter(JsonType jsonType)
      : base(jsonType)
    {
    }
  }
}
