/*
 * Two collection converters that write and read their entries through a per-element
 * DirectJsonConverter held as Converter. The list form writes elements one after another and
 * accepts only unnamed values. The dictionary form writes each entry as a property name followed
 * by its value and stores entries by key. Each passes Array or Object as its JSON type and
 * supplies a fresh List or Dictionary as its starting value.
 */
using System.Collections;
using Internals.Synchronization;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters.Collections;

internal class AdvancedDirectCollectionJsonConverter<T, TConverter> : AdvancedDirectEnumerableJsonConverter<T, ICollection<T>, IEnumerable<T>, TConverter> where TConverter : DirectJsonConverter<T>
{
    protected AdvancedDirectCollectionJsonConverter(TConverter converter) : base(JsonType.Array, converter) { }

    protected AdvancedDirectCollectionJsonConverter(ISlow<TConverter> slowConverter) : base(JsonType.Array, slowConverter) { }

    /// <summary>
    /// The getter builds a new list on every access, so two accesses never return the same list.
    /// </summary>
    protected sealed override ICollection<T> ExistingValue => new List<T>();

    protected sealed override void Serialize(JsonWriter writer, IEnumerable<T> value, JsonSerializer serializer)
    {
        if (value == null) { throw new ArgumentNullException(nameof(value)); }

        foreach (var entry in value)
        {
            this.Converter.WriteJsonGeneric(writer, entry, serializer);
        }
    }
    
    /// <summary>
    /// Array elements arrive without a property name, so a non-empty key throws ArgumentException.
    /// The null check on the collection runs only for unnamed values.
    /// </summary>
    protected sealed override void Add(ref ICollection<T> collection, string key, T value)
    {
        if (string.IsNullOrEmpty(key))
        {
            if (collection == null) { throw new ArgumentNullException(nameof(collection)); }
            collection.Add(value);
        }
        else
        {
            throw new ArgumentException("The property name must be null or empty.", nameof(key));
        }
    }
}

internal class AdvancedDirectDictionaryJsonConverter<T, TConverter> : AdvancedDirectEnumerableJsonConverter<T, IDictionary<string, T>, TConverter> where TConverter : DirectJsonConverter<T>
{
    protected AdvancedDirectDictionaryJsonConverter(TConverter converter) : base(JsonType.Object, converter) { }

    protected AdvancedDirectDictionaryJsonConverter(ISlow<TConverter> slowConverter) : base(JsonType.Object, slowConverter) { }

    protected sealed override IDictionary<string, T> ExistingValue => new Dictionary<string, T>();

    protected sealed override void Serialize(JsonWriter writer, IDictionary<string, T> value, JsonSerializer serializer)
    {
        if (writer == null) { throw new ArgumentNullException(nameof(writer)); }
        if (value == null) { throw new ArgumentNullException(nameof(value)); }

        foreach (var entry in value)
        {
            writer.WritePropertyName(entry.Key);
            this.Converter.WriteJsonGeneric(writer, entry.Value, serializer);
        }
    }

    /// <summary>
    /// Unlike the list form, an empty key is accepted here. On the Dictionary from ExistingValue, a
    /// repeated key makes Add throw ArgumentException.
    /// </summary>
    protected sealed override void Add(ref IDictionary<string, T> collection, string key, T value)
    {
        if (collection == null) { throw new ArgumentNullException(nameof(collection)); }
        if (key == null) { throw new ArgumentNullException(nameof(key)); }
        collection.Add(key, value);
    }
}
