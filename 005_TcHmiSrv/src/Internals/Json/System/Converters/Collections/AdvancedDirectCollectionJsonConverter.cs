/*
 * Adapts the shared enumerable converter to two JSON shapes. Arrays of items are read into a
 * List<T>, and objects are read into a Dictionary<string, T> keyed by property name. Both shapes
 * write each element through the element converter. On reading, each parsed element reaches Add
 * together with the property name it sat under, if any. The collection form rejects names and the
 * dictionary form requires them.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Internals.Synchronization;
using JetBrains.Annotations;

namespace Internals.Json.System.Converters.Collections
{
    internal class AdvancedDirectCollectionJsonConverter<T, TConverter> : AdvancedDirectEnumerableJsonConverter<T, ICollection<T>, IEnumerable<T>, TConverter>
        where TConverter : DirectJsonConverter<T>
    {
        #region Constructors

        protected AdvancedDirectCollectionJsonConverter([NotNull] TConverter converter) : base(JsonType.Array, converter) {}

        protected AdvancedDirectCollectionJsonConverter([NotNull] ISlow<TConverter> slowConverter) : base(JsonType.Array, slowConverter) {}

        #endregion
        #region Properties

        /// <summary>
        /// A new list on each access, so each read fills its own collection rather than one shared
        /// across calls.
        /// </summary>
        protected sealed override ICollection<T> ExistingValue => new List<T>();

        #endregion
        #region Methods

        protected sealed override void Serialize(Utf8JsonWriter writer, IEnumerable<T> value, JsonSerializerOptions options)
        {
            value.ThrowIfNull(nameof(value));

            // Items are written one after another in enumeration order, each by the element
            // converter.
            foreach (var item in value)
            {
                Converter.WriteJsonGeneric(writer, item, options);
            }
        }

        protected sealed override void Add(ref ICollection<T> collection, string? key, T value)
        {
            // Array elements carry no property name, and an empty string is treated like null
            // here. Any other name means the element came from an object, so it is rejected with
            // an ArgumentException.
            if (string.IsNullOrEmpty(key))
            {
                collection.ThrowIfNull(nameof(collection));

                collection.Add(value);
            }
            else
            {
                throw new ArgumentException("The property name must be null or empty.", nameof(key));
            }
        }

        #endregion
    }

    internal class AdvancedDirectDictionaryJsonConverter<T, TConverter> : AdvancedDirectEnumerableJsonConverter<T, IDictionary<string, T>, TConverter>
        where TConverter : DirectJsonConverter<T>
    {
        #region Constructors

        protected AdvancedDirectDictionaryJsonConverter([NotNull] TConverter converter) : base(JsonType.Object, converter) {}

        protected AdvancedDirectDictionaryJsonConverter([NotNull] ISlow<TConverter> slowConverter) : base(JsonType.Object, slowConverter) {}

        #endregion
        #region Properties

        protected sealed override IDictionary<string, T> ExistingValue => new Dictionary<string, T>();

        #endregion
        #region Methods

        protected sealed override void Serialize(Utf8JsonWriter writer, IDictionary<string, T> value, JsonSerializerOptions options)
        {
            writer.ThrowIfNull(nameof(writer));
            value.ThrowIfNull(nameof(value));

            // Each entry becomes a property name followed by its value, in the dictionary's
            // enumeration order.
            foreach (var item in value)
            {
                writer.WritePropertyName(item.Key);

                Converter.WriteJsonGeneric(writer, item.Value, options);
            }
        }

        protected sealed override void Add(ref IDictionary<string, T> collection, string key, T value)
        {
            collection.ThrowIfNull(nameof(collection));
            key.ThrowIfNull(nameof(key));

            // With the Dictionary from ExistingValue, Add throws on a key already present. A JSON
            // object that repeats a property name therefore fails instead of keeping the last
            // value.
            collection.Add(key, value);
        }

        #endregion
    }
}
