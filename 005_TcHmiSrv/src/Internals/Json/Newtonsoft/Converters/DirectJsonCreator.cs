using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Standard.Extensions;
using System.Collections.Generic;

namespace Internals.Json.Newtonsoft.Converters
{
  /// <summary>
  /// Defines methods to create and deserialize JSON with the built-in core converter.
  /// </summary>
  /// <typeparam name="T">Class that inherits from <see cref="JsonConverter{T}"/>.</typeparam>
  internal abstract class DirectJsonCreator<T> : DirectJsonConverter<T>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectJsonCreator{T}"/> class.
    /// </summary>
    /// <param name="jsonType">The possible types of JSON the converter will deserialize.</param>
    /// <exception cref="ArgumentException">JSON type cannot be '{<paramref name="jsonType"/>}'.</exception>
    protected DirectJsonCreator(JsonType jsonType)
      : this(jsonType, EqualityComparer<T>.Default)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectJsonCreator{T}"/> class.
    /// </summary>
    /// <param name="jsonType">The possible types of JSON the converter will deserialize.</param>
    /// <param name="comparer">The comparer that tells whether a value is the default one.</param>
    /// <exception cref="ArgumentException">JSON type cannot be '{<paramref name="jsonType"/>}'.</exception>
    protected DirectJsonCreator(JsonType jsonType, IEqualityComparer<T> comparer)
      : base(jsonType, comparer, true)
    {
    }

    /// <summary>
    /// Gets the existing value that has been populated. Is <see langword="null"/> if <see cref="EqualityComparer{T}.Default"/> returns <see langword="true"/>.
    /// </summary>
    protected sealed override T ExistingValue => default;

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON object token.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    protected virtual T CreateFromObject(JsonReader reader, JsonSerializer serializer) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from an object is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON array token.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    protected virtual T CreateFromArray(JsonReader reader, JsonSerializer serializer) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from an array is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON bool token.
    /// </summary>
    /// <param name="value">The bool value of the current JSON bool property name token.</param>
    protected virtual T CreateFromBool(bool value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from a boolean value is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON integer token.
    /// </summary>
    /// <param name="value">The integer primitive value of the current JSON integer property name token.</param>
    protected virtual T CreateFromNumber(IConvertible value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from an integer is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON double token.
    /// </summary>
    /// <param name="value">The double primitive value of the current JSON double property name token.</param>
    protected virtual T CreateFromDouble(double value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from a double-precision floating-point number is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON string token.
    /// </summary>
    /// <param name="value">The string value of the current JSON string property name token.</param>
    protected virtual T CreateFromString(string value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from a string is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON <see cref="DateTime"/> token.
    /// </summary>
    /// <param name="value">The <see cref="DateTime"/> primitive value of the current JSON <see cref="DateTime"/> property name token.</param>
    protected virtual T CreateFromDateTime(DateTime value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from a date time value is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON <see cref="TimeSpan"/> token.
    /// </summary>
    /// <param name="value">The <see cref="TimeSpan"/> primitive value of the current JSON <see cref="TimeSpan"/> property name token.</param>
    protected virtual T CreateFromTimeSpan(TimeSpan value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from a time span value is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON byte array token.
    /// </summary>
    /// <param name="value">The byte array of the current JSON byte array property name token.</param>
    protected virtual T CreateFromBytes(byte[] value) 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from an array of bytes is not implemented.", typeof(T)));

    /// <summary>
    /// Creates an instance of the <typeparamref name="T"/> type from the current JSON null token.
    /// </summary>
    protected virtual T CreateFromNull() 
      => throw new NotImplementedException(string.Format("Creating an instance of type '{0}' from a null value is not implemented.", typeof(T)));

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
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeObject(ref T existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
    {
      // A creator builds the whole value from one token, so the call is valid only at the root,
      // where no property name is pending.
      if (propertyName == null)
      {
        // CreateFromObject must consume the entire object from the reader, because the base loop
        // returns immediately afterwards.
        existingValue = CreateFromObject(reader, serializer);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON array token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON array property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON array token, if any.</param>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeArray(ref T existingValue, string propertyName, JsonReader reader, JsonSerializer serializer)
    {
      // Like objects, an array is accepted only at the root.
      if (propertyName == null)
      {
        // CreateFromArray must consume the entire array from the reader, because the base loop
        // returns immediately afterwards.
        existingValue = CreateFromArray(reader, serializer);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON bool token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON bool property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON bool token, if any.</param>
    /// <param name="value">The bool value of the current JSON bool property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeBool(ref T existingValue, string propertyName, bool value)
    {
      // A creator accepts a boolean only at the root, where no property name is pending.
      if (propertyName == null)
      {
        existingValue = CreateFromBool(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON integer token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON integer property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON integer token, if any.</param>
    /// <param name="value">The integer value of the current JSON integer property name token.</param>
    /// <param name="validator">The <see cref="IDirectJsonValidator"/> implementation that determines if validation is required.</param>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    protected sealed override bool DeserializeNumber(ref T existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
    {
      // A creator accepts a number only at the root. Integers and floats that the double hook does
      // not take both reach this point.
      if (propertyName == null)
      {
        existingValue = CreateFromNumber(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON double token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON double property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON double token, if any.</param>
    /// <param name="value">The double value of the current JSON double property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeDouble(ref T existingValue, string propertyName, double value)
    {
      // A creator accepts a double only at the root. Because this override always returns true or
      // throws, the DeserializeNumber fallback is never reached for floats.
      if (propertyName == null)
      {
        existingValue = CreateFromDouble(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON string token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON string property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON string token, if any.</param>
    /// <param name="value">The string value of the current JSON string property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeString(ref T existingValue, string propertyName, string value)
    {
      // A creator accepts a string only at the root. Strings that fail duration parsing also
      // arrive here.
      if (propertyName == null)
      {
        existingValue = CreateFromString(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON <see cref="DateTime"/> token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON <see cref="DateTime"/> property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON <see cref="DateTime"/> token, if any.</param>
    /// <param name="value">The <see cref="DateTime"/> value of the current JSON <see cref="DateTime"/> property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeDateTime(ref T existingValue, string propertyName, DateTime value)
    {
      // A creator accepts a date only at the root, where no property name is pending.
      if (propertyName == null)
      {
        existingValue = CreateFromDateTime(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON <see cref="TimeSpan"/> token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON <see cref="TimeSpan"/> property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON <see cref="TimeSpan"/> token, if any.</param>
    /// <param name="value">The <see cref="TimeSpan"/> value of the current JSON <see cref="TimeSpan"/> property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeTimeSpan(ref T existingValue, string propertyName, TimeSpan value)
    {
      // A creator accepts a time span only at the root, where no property name is pending.
      if (propertyName == null)
      {
        existingValue = CreateFromTimeSpan(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON byte array token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON byte array property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON byte array token, if any.</param>
    /// <param name="value">The byte array of the current JSON byte array property name token.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeBytes(ref T existingValue, string propertyName, byte[] value)
    {
      // A creator accepts a byte array only at the root, where no property name is pending.
      if (propertyName == null)
      {
        existingValue = CreateFromBytes(value);
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Deserializes the values of the current JSON null token.
    /// </summary>
    /// <param name="existingValue">The current value of the current JSON null property name token to be replaced, if any.</param>
    /// <param name="propertyName">The current property name of the JSON null token, if any.</param>
    /// <returns><see langword="true"/> if <paramref name="existingValue"/> has been deserialized; otherwise, <see langword="false"/>.</returns>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    protected sealed override bool DeserializeNull(ref T existingValue, string propertyName)
    {
      // A creator accepts a null only at the root, and only when the serializer includes nulls,
      // since skipped nulls never reach the hook.
      if (propertyName == null)
      {
        existingValue = CreateFromNull();
        return true;
      }

      // A pending property name here would mean the creator is being used to populate members,
      // which it does not support.
      throw new ArgumentException("The property name must be null or empty.", "propertyName");
    }

    /// <summary>
    /// Reads the values from the specified JSON reader.
    /// </summary>
    /// <param name="reader">The JSON reader to read from.</param>
    /// <param name="existingValue">The current value to be updated.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Deserializing JSON failed because of an invalid JSON reader.</exception>
    /// <exception cref="ArgumentException">The existing value must be the default value.</exception>
    protected sealed override T ReadJson(JsonReader reader, T existingValue, JsonSerializer serializer)
    {
      // A creator always builds a new value, so only default is accepted, and it is forwarded with
      // hasExistingValue false.
      if (Comparer.Equals(existingValue, default))
      {
        return ReadJson(reader, typeof(T), existingValue, false, serializer);
      }

      // A non-default value cannot be populated by a creator.
      throw new ArgumentException("The existing value must be the default value.", "existingValue");
    }
  }
}
