using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Standard.Extensions;
using Internals.Synchronization;
using CG = System.Collections.Generic;

namespace Internals.Json.Newtonsoft.Converters.Collections
{
  /// <summary>
  /// Serializes or deserializes an <see cref="CG.IDictionary{String, T}"/> value to or from JSON object token.
  /// </summary>
  /// <typeparam name="T">The type of the value.</typeparam>
  /// <typeparam name="TConverter">The <see cref="CG.IDictionary{String, T}"/> implementation to deserialize to.</typeparam>
  internal class AdvancedDirectDictionaryJsonConverter<T, TConverter>
    : AdvancedDirectEnumerableJsonConverter<T, CG.IDictionary<string, T>, TConverter>
    where TConverter : DirectJsonConverter<T>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AdvancedDirectDictionaryJsonConverter{T, TConverter}"/> class.
    /// </summary>
    /// <param name="converter">The <typeparamref name="TConverter"/> instance to (de)serialize <typeparamref name="T"/> with.</param>
    protected AdvancedDirectDictionaryJsonConverter(TConverter converter)
      : base(JsonType.Object, converter)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AdvancedDirectDictionaryJsonConverter{T, TConverter}"/> class.
    /// </summary>
    /// <param name="slowConverter">The <typeparamref name="TConverter"/> instance to (de)serialize <typeparamref name="T"/> with.</param>
    protected AdvancedDirectDictionaryJsonConverter(ISlow<TConverter> slowConverter)
      : base(JsonType.Object, slowConverter)
    {
    }

    /// <summary>
    /// Gets the existing value that has been populated. Is <see langword="null"/> if <see cref="EqualityComparer{T}.Default"/> returns <see langword="true"/>.
    /// </summary>
    protected sealed override CG.IDictionary<string, T> ExistingValue => new Dictionary<string, T>();

    /// <summary>
    /// Serializes the values of the specified value to the specified JSON writer.
    /// </summary>
    /// <param name="writer">The JSON writer to write to.</param>
    /// <param name="value">The current JSON value to serialize.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="ArgumentNullException">
    /// <para>The value cannot be null. (Parameter 'writer')</para>
    /// <para>The value cannot be null. (Parameter 'value')</para>
    /// </exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON writer.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON object start token.</exception>
    protected sealed override void Serialize(JsonWriter writer, CG.IDictionary<string, T> value, JsonSerializer serializer)
    {
      // Json.NET rejects a null property name, so the dictionary keys written below are never
      // null.
      writer.ThrowIfNull(nameof(writer));
      value.ThrowIfNull(nameof(value));
      foreach (var item in value)
      {
        // Keys are written in the dictionary's enumeration order.
        writer.WritePropertyName(item.Key);
        Converter.WriteJsonGeneric(writer, item.Value, serializer);
      }
    }

    /// <summary>
    /// Adds a value to the specified <see cref="CG.IDictionary{String, T}"/> value.
    /// </summary>
    /// <param name="collection">The <see cref="CG.IDictionary{String, T}"/> to add the value to.</param>
    /// <param name="key">The key of the JSON value.</param>
    /// <param name="value">The value to add.</param>
    /// <exception cref="ArgumentNullException">
    /// <para>The value cannot be null. (Parameter 'collection')</para>
    /// <para>The value cannot be null. (Parameter 'key')</para>
    /// </exception>
    protected sealed override void Add(ref CG.IDictionary<string, T> collection, string key, T value)
    {
      // A key that is null is rejected here. Dictionary.Add throws on a duplicate key, so a
      // repeated JSON property fails instead of overwriting the earlier value.
      collection.ThrowIfNull(nameof(collection));
      key.ThrowIfNull(nameof(key));
      collection.Add(key, value);
    }
  }
}
