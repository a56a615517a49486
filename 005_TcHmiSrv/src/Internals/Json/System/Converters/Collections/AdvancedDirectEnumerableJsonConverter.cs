/*
 * Turns each JSON value that arrives for a collection entry into a T and passes it, with the
 * entry's key, to the derived class's Add. Object and array values are read by a separate element
 * converter through ReadJsonGeneric. Booleans, numbers, strings and null go through ConvertFrom
 * hooks, which throw NotImplementedException unless a subclass overrides them. The element
 * converter is either held directly or fetched from an ISlow wrapper on each use, and a flag set
 * in the constructor records which. Every path runs through DeserializeCollection, so the
 * collection must already exist.
 */
using Internals.Synchronization;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;

namespace Internals.Json.System.Converters.Collections;

internal abstract class AdvancedDirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection, TConverter> : DirectJsonConverter<TReadCollection, TWriteCollection> where TReadCollection : TWriteCollection where TConverter : IDirectJsonConverterReader<T>
{
    /// <summary>
    /// Set only by the direct-converter constructor and left as default otherwise, so read it
    /// through Converter rather than directly.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TConverter _converter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<TConverter> _slowConverter;

    /// <summary>
    /// True when the ISlow constructor ran. Converter uses it to pick a field, because each
    /// constructor sets only one of the two.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Boolean _useSlowConverter;

    /// <summary>
    /// A null slowConverter throws ArgumentNullException. Its Value is not read here but on every
    /// access to Converter.
    /// </summary>
    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter) : base(jsonType, false)
    {
        _useSlowConverter = true;
        _converter = default!; //HACK: Suppress warning because we use the marker '_useSlowConverter' to determine if the field '_converter' is used
        _slowConverter = slowConverter ?? throw new ArgumentNullException(nameof(slowConverter));
    }

    [NullCheck]
    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter) : base(jsonType, false)
    {
        converter.ThrowIfNull(nameof(converter));

        _useSlowConverter = false;
        _converter = converter;
        _slowConverter = null!; //HACK: Suppress warning because we use the marker '_useSlowConverter' to determine if the field '_slowConverter' is used
    }

    protected sealed override HashSet<String> PropertyNames { get; }

    [NullCheck]
    [NullCheck(1)]
    protected TConverter Converter => _useSlowConverter ? _slowConverter.Value : _converter;

    /// <summary>
    /// Throws on a null collection before Add, so the caller must supply an existing instance. The
    /// key is the property name given to the calling Deserialize method and may be null.
    /// </summary>
    private void DeserializeCollection([NullCheck] ref TReadCollection collection, String? key, T value)
    {
        collection.ThrowIfNull(nameof(collection));

        Add(ref collection, key, value);
    }

    protected abstract void Add(ref TReadCollection collection, String? key, T value);

    /// <summary>
    /// These default hooks for scalar values throw NotImplementedException. A subclass overrides
    /// only the kinds of value its elements can be built from.
    /// </summary>
    protected virtual T ConvertFromBool(Boolean value)
    {
        throw new NotImplementedException($"Converting a boolean value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
    }

    protected virtual T ConvertFromNumber(IConvertible value)
    {
        throw new NotImplementedException($"Converting an integer to an instance of type '{typeof(TReadCollection)}' is not implemented.");
    }

    protected virtual T ConvertFromString(String value)
    {
        throw new NotImplementedException($"Converting a string to an instance of type '{typeof(TReadCollection)}' is not implemented.");
    }

    protected virtual T ConvertFromBytes(Byte[] value)
    {
        throw new NotImplementedException($"Converting an array of bytes to an instance of type '{typeof(TReadCollection)}' is not implemented.");
    }

    protected virtual T ConvertFromNull()
    {
        throw new NotImplementedException($"Converting a null value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
    }

    /// <summary>
    /// Object and array values are not converted here. The element converter reads them, and the
    /// result is added under propertyName.
    /// </summary>
    protected sealed override Boolean DeserializeObject(ref TReadCollection existingValue, String? propertyName, ref Utf8JsonReader reader, JsonSerializerOptions options, ref IDirectJsonValidator? validator)
    {
        DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(ref reader, options));

        return true;
    }

    protected sealed override Boolean DeserializeArray(ref TReadCollection existingValue, String? propertyName, ref Utf8JsonReader reader, JsonSerializerOptions options)
    {
        DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(ref reader, options));

        return true;
    }

    /// <summary>
    /// Scalar values pass through the matching ConvertFrom hook before Add, and every Deserialize
    /// method here returns true.
    /// </summary>
    protected sealed override Boolean DeserializeBool(ref TReadCollection existingValue, String? propertyName, Boolean value)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromBool(value));

        return true;
    }

    protected sealed override Boolean DeserializeNumber(ref TReadCollection existingValue, String? propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromNumber(value));

        return true;
    }

    protected sealed override Boolean DeserializeString(ref TReadCollection existingValue, String? propertyName, String value)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromString(value));

        return true;
    }

    protected sealed override Boolean DeserializeNull(ref TReadCollection existingValue, String? propertyName)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromNull());

        return true;
    }
}

/// <summary>
/// Shorthand for the case where the same collection type is both read and written.
/// </summary>
internal abstract class AdvancedDirectEnumerableJsonConverter<T, TCollection, TConverter> : AdvancedDirectEnumerableJsonConverter<T, TCollection, TCollection, TConverter> where TConverter : IDirectJsonConverterReader<T>
{
    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter) : base(jsonType, slowConverter)
    {
    }

    [NullCheck]
    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter) : base(jsonType, converter)
    {
    }
}
