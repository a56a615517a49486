/*
 * Converts string-keyed dictionaries to and from JSON objects, one property per entry. Writing
 * emits each key as a property name and lets the element converter write the value; reading starts
 * from a new empty Dictionary and inserts each parsed property through Add.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Internals.Synchronization;

namespace Internals.Json.System.Converters.Collections;

internal class AdvancedDirectDictionaryJsonConverter<T, TConverter>
    : AdvancedDirectEnumerableJsonConverter<T, IDictionary<string, T>, TConverter>
    where TConverter : DirectJsonConverter<T>
{
    protected AdvancedDirectDictionaryJsonConverter(TConverter converter)
        : base(JsonType.Object, converter)
    {
    }

    protected AdvancedDirectDictionaryJsonConverter(ISlow<TConverter> slowConverter)
        : base(JsonType.Object, slowConverter)
    {
    }

    /// <summary>
    /// A new empty dictionary is built on every access.
    /// </summary>
    protected sealed override IDictionary<string, T> ExistingValue => new Dictionary<string, T>();

    protected sealed override void Serialize(
        Utf8JsonWriter writer,
        IDictionary<string, T> value,
        JsonSerializerOptions options)
    {
        if (writer == null)
            throw new ArgumentNullException(nameof(writer));

        if (value == null)
            throw new ArgumentNullException(nameof(value));

        // Property order follows the dictionary's enumeration order.
        foreach (var entry in value)
        {
            writer.WritePropertyName(entry.Key);
            Converter.WriteJsonGeneric(writer, entry.Value, options);
        }
    }

    protected sealed override void Add(
        ref IDictionary<string,T> collection,
        string key,
        T value)
    {
        if (collection == null)
            throw new ArgumentNullException(nameof(collection));

        if (key == null)
            throw new ArgumentNullException(nameof(key));

        // Into the Dictionary from ExistingValue, a property name repeated in the JSON throws
        // ArgumentException rather than replacing the earlier value.
        collection.Add(key, value);
    }
}
