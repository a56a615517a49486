/*
 * Base for converters that fill a collection from JSON, one element per property or item, adding
 * each element through the abstract Add. Object and array values are read by the element converter
 * through ReadJsonGeneric, while booleans, numbers, strings and null go through ConvertFrom hooks
 * that throw NotImplementedException until a subclass overrides them. The element converter is
 * supplied either directly or as an ISlow, and Converter reads the ISlow's Value on each access.
 * The three-parameter class covers the case where the read and written collection types are the
 * same.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using Internals.Synchronization;

namespace Internals.Json.System.Converters.Collections;

internal abstract class AdvancedDirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection, TConverter>
    : DirectJsonConverter<TReadCollection, TWriteCollection>
    where TReadCollection : TWriteCollection
    where TConverter : IDirectJsonConverterReader<T>
{

    #region Fields

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TConverter _converter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<TConverter> _slowConverter;

    /// <summary>
    /// Fixed at construction and decides which of the two fields Converter returns, so the field
    /// left default or null is never read.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool _useSlowConverter;

    #endregion

    #region Abstract methods

    /// <summary>
    /// Receives the property name as key; through ref an implementation may also replace the
    /// collection.
    /// </summary>
    protected abstract void Add(ref TReadCollection collection, string key, T value);

    #endregion

    #region Constructors

    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter)
        : base(jsonType, false)
    {
        _useSlowConverter = true;
        _converter = default!;
        _slowConverter = slowConverter ?? throw new ArgumentNullException(nameof(slowConverter));
    }

    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter)
        : base(jsonType, false)
    {
        if (converter == null)
            throw new ArgumentNullException(nameof(converter));

        _useSlowConverter = false;
        _converter = converter;
        _slowConverter = null!;
    }

    #endregion

    #region Properties

    protected sealed override HashSet<string> PropertyNames { get; }

    /// <summary>
    /// Value is read on every access, not cached in this class.
    /// </summary>
    protected TConverter Converter => _useSlowConverter ? _slowConverter.Value : _converter;

    #endregion

    #region Methods

    #region DeserializeCollection

    /// <summary>
    /// The null check means ExistingValue, or whatever Add last stored through ref, must be
    /// non-null before an element arrives.
    /// </summary>
    private void DeserializeCollection(ref TReadCollection collection, string key, T value)
    {
        if (collection == null)
            throw new ArgumentNullException(nameof(collection));

        Add(ref collection, key, value);
    }

    #endregion

    #region Convert

    /// <summary>
    /// Override to accept JSON true or false as elements; the default throws, so a boolean in the
    /// collection stops deserialization.
    /// </summary>
    protected virtual T ConvertFromBool(bool value) =>
        throw new NotImplementedException(
            $"Converting a boolean value to an instance of type '{typeof(TReadCollection)}' is not implemented.");

    /// <summary>
    /// Receives the parsed number as IConvertible, so an override picks the target numeric type,
    /// e.g. value.ToInt32(null).
    /// </summary>
    protected virtual T ConvertFromNumber(IConvertible value) =>
        throw new NotImplementedException(
            $"Converting an integer to an instance of type '{typeof(TReadCollection)}' is not implemented.");

    protected virtual T ConvertFromString(string value) =>
        throw new NotImplementedException(
            $"Converting a string to an instance of type '{typeof(TReadCollection)}' is not implemented.");

    protected virtual T ConvertFromBytes(byte[] value) =>
        throw new NotImplementedException(
            $"Converting an array of bytes to an instance of type '{typeof(TReadCollection)}' is not implemented.");

    /// <summary>
    /// Override to decide what a JSON null element becomes; the default throws.
    /// </summary>
    protected virtual T ConvertFromNull() =>
        throw new NotImplementedException(
            $"Converting a null value to an instance of type '{typeof(TReadCollection)}' is not implemented.");

    #endregion

    /// <summary>
    /// Each object value is read whole by the element converter and added under propertyName.
    /// </summary>
    protected sealed override bool DeserializeObject(ref TReadCollection existingValue, string propertyName,
        ref Utf8JsonReader reader, JsonSerializerOptions options, ref IDirectJsonValidator validator)
    {
        DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(ref reader, options));
        return true;
    }

    protected sealed override bool DeserializeArray(ref TReadCollection existingValue, string propertyName,
        ref Utf8JsonReader reader, JsonSerializerOptions options)
    {
        DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(ref reader, options));
        return true;
    }

    /// <summary>
    /// Scalars skip the element converter and go through the ConvertFrom hooks.
    /// </summary>
    protected sealed override bool DeserializeBool(ref TReadCollection existingValue, string propertyName,
        bool value)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromBool(value));
        return true;
    }

    protected sealed override bool DeserializeNumber(ref TReadCollection existingValue, string propertyName,
        IConvertible value, ref IDirectJsonValidator validator)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromNumber(value));
        return true;
    }

    protected sealed override bool DeserializeString(ref TReadCollection existingValue, string propertyName,
        string value)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromString(value));
        return true;
    }

    protected sealed override bool DeserializeNull(ref TReadCollection existingValue, string propertyName)
    {
        DeserializeCollection(ref existingValue, propertyName, ConvertFromNull());
        return true;
    }

    #endregion
}

/// <summary>
/// Uses one type for both the collection being read and the one being written.
/// </summary>
internal abstract class AdvancedDirectEnumerableJsonConverter<T, TCollection, TConverter>
    : AdvancedDirectEnumerableJsonConverter<T, TCollection, TCollection, TConverter>
    where TConverter : IDirectJsonConverterReader<T>
{
    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter)
        : base(jsonType, slowConverter)
    {

    }

    protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter)
        : base(jsonType, converter)
    {

    }
}
