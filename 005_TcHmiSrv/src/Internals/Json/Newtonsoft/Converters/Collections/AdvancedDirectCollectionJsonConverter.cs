using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Standard.Extensions;
using Internals.Synchronization;

namespace Internals.Json.Newtonsoft.Converters.Collections
{
  /// <summary>
  /// Serializes or deserializes an <see cref="ICollection{T}"/> value to or from JSON array token.
  /// </summary>
  /// <typeparam name="T">The type of the value.</typeparam>
  /// <typeparam name="TConverter">The <see cref="ICollection{T}"/> implementation to deserialize to.</typeparam>
  internal class AdvancedDirectCollectionJsonConverter<T, TConverter>
    : AdvancedDirectEnumerableJsonConverter<T, ICollection<T>, IEnumerable<T>, TConverter>
    where TConverter : DirectJsonConverter<T>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AdvancedDirectCollectionJsonConverter{T, TConverter}"/> class.
    /// </summary>
    /// <param name="converter">The <typeparamref name="TConverter"/> instance to (de)serialize <typeparamref name="T"/> with.</param>
    protected AdvancedDirectCollectionJsonConverter(TConverter converter)
      : base(JsonType.Array, converter)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AdvancedDirectCollectionJsonConverter{T, TConverter}"/> class.
    /// </summary>
    /// <param name="slowConverter">The <typeparamref name="TConverter"/> instance to (de)serialize <typeparamref name="T"/> with.</param>
    protected AdvancedDirectCollectionJsonConverter(ISlow<TConverter> slowConverter)
      : base(JsonType.Array, slowConverter)
    {
    }

    /// <summary>
    /// Gets the existing value that has been populated. Is <see langword="null"/> if <see cref="EqualityComparer{T}.Default"/> returns <see langword="true"/>.
    /// </summary>
    protected sealed override ICollection<T> ExistingValue => new List<T>();

    /// <summary>
    /// Serializes the values of the specified value to the specified JSON writer.
    /// </summary>
    /// <param name="writer">The JSON writer to write to.</param>
    /// <param name="value">The current JSON value to serialize.</param>
    /// <param name="serializer">The calling JSON serializer.</param>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON writer.</exception>
    /// <exception cref="JsonException">Serializing JSON failed because of an invalid JSON array start token.</exception>
    /// <exception cref="ArgumentNullException">The value cannot be null. (Parameter 'value')</exception>
    protected sealed override void Serialize(JsonWriter writer, IEnumerable<T> value, JsonSerializer serializer)
    {
      // WriteJsonGeneric has already written null for a null value, so this guards only direct
      // calls.
      value.ThrowIfNull(nameof(value));
      foreach (var item in value)
      {
        // Each item goes through the element converter, so null items are written as JSON null.
        Converter.WriteJsonGeneric(writer, item, serializer);
      }
    }

    /// <summary>
    /// Adds a value to the specified <see cref="ICollection{T}"/> value.
    /// </summary>
    /// <param name="collection">The <see cref="ICollection{T}"/> to add the value to.</param>
    /// <param name="key">The key of the JSON value.</param>
    /// <param name="value">The value to add.</param>
    /// <exception cref="ArgumentException">The property name must be null or empty.</exception>
    /// <exception cref="ArgumentNullException">The value cannot be null. (Parameter 'collection')</exception>
    protected sealed override void Add(ref ICollection<T> collection, string key, T value)
    {
      // Array items have no key, so only a null or empty key is accepted.
      if (string.IsNullOrEmpty(key))
      {
        collection.ThrowIfNull(nameof(collection));
        // The collection is the List created by ExistingValue unless the caller supplied another
        // one. A read-only collection would throw here.
        collection.Add(value);
      }
      else
      {
        throw new ArgumentException("The property name must be null or empty.", nameof(key));
      }
    }
  }
}
