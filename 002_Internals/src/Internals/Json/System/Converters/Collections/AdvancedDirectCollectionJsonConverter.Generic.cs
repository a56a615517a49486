/*
 * Converts a collection to and from a JSON array by handing each element to a
 * DirectJsonConverter<T> and declaring the array JSON type to the base. Reading starts from a
 * fresh List<T> and receives elements through Add. Writing passes each item to the element
 * converter in order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

// ReSharper disable once CheckNamespace

namespace Internals.Json.System.Converters.Collections
{
    internal class AdvancedDirectCollectionJsonConverter<T, TConverter> : AdvancedDirectEnumerableJsonConverter<T, ICollection<T>, IEnumerable<T>, TConverter> where TConverter : DirectJsonConverter<T>
    {
        protected AdvancedDirectCollectionJsonConverter(TConverter converter) : base(JsonType.Array, converter)
        {
        }

        protected AdvancedDirectCollectionJsonConverter(Synchronization.ISlow<TConverter> slowConverter) : base(JsonType.Array, slowConverter)
        {
        }

        /// <summary>
        /// Each get builds a new empty List&lt;T&gt;, so two reads never share one collection.
        /// </summary>
        protected sealed override ICollection<T> ExistingValue => new List<T>();

        protected sealed override void Serialize(Utf8JsonWriter writer, IEnumerable<T> value, JsonSerializerOptions options)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Null items still go to WriteJsonGeneric, which writes them as JSON null.
            foreach (var item in value)
                Converter.WriteJsonGeneric(writer, item, options);
        }

        /// <summary>
        /// Array elements carry no property name, so any non-empty key is rejected; the null check
        /// on collection applies only on the accepted path.
        /// </summary>
        protected sealed override void Add(ref ICollection<T> collection, string key, T value)
        {
            if (string.IsNullOrEmpty(key)) {
                if (collection == null)
                    throw new ArgumentNullException(nameof(collection));

                collection.Add(value);
            }
            else
                throw new ArgumentException("The property name must be null or empty.", nameof(key));
        }
    }
}
