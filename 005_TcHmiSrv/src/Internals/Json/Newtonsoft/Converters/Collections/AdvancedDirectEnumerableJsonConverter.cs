/*
 * Deserializes a JSON collection by turning each element into a T and passing it, with its
 * property name, to the abstract Add hook. Object and array elements are read whole by the element
 * converter, which is held either directly or through an ISlow wrapper. Scalar and null elements
 * go through ConvertFrom hooks, which throw NotImplementedException unless a subclass overrides
 * them. Each Deserialize override is sealed and returns true, so subclasses change only the hooks
 * and Add.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Collections.Generic;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Synchronization;

namespace Internals.Json.Newtonsoft.Converters.Collections
{
    internal abstract partial class AdvancedDirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection, TConverter> : DirectJsonConverter<TReadCollection, TWriteCollection>
        where TReadCollection : TWriteCollection
        where TConverter : IDirectJsonConverterReader<T>
    {
        /// <summary>
        /// Only one of _converter and _slowConverter is used, as chosen by _useSlowConverter in the
        /// constructor that ran.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TConverter _converter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<TConverter> _slowConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _useSlowConverter;

        private AdvancedDirectEnumerableJsonConverter(JsonType jsonType, IEqualityComparer<TReadCollection> comparer, ISlow<TConverter> slowConverter)
            : base(jsonType, comparer, false)
        {
            // Only the wrapper is stored here; its Value is not read until Converter is accessed.
            _useSlowConverter = true;
            _converter = default(TConverter);

            _slowConverter = slowConverter ?? throw new ArgumentNullException(nameof(slowConverter));
        }

        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter)
            : this(jsonType, EqualityComparer<TReadCollection>.Default, slowConverter)
        {
        }

        private AdvancedDirectEnumerableJsonConverter(JsonType jsonType, IEqualityComparer<TReadCollection> comparer, TConverter converter)
            : base(jsonType, comparer, false)
        {
            // A null converter is rejected before any field is set.
            converter.ThrowIfNull(nameof(converter));

            _useSlowConverter = false;
            _converter = converter;
            _slowConverter = null;
        }

        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter)
            : this(jsonType, EqualityComparer<TReadCollection>.Default, converter)
        {
        }

        /// <summary>
        /// In the slow mode this reads _slowConverter.Value on every access, so each object or
        /// array element uses whatever the wrapper returns at that moment.
        /// </summary>
        protected TConverter Converter => _useSlowConverter ? _slowConverter.Value : _converter;

        private void DeserializeCollection(ref TReadCollection collection, string key, T value)
        {
            // The existing collection must be non-null when an element arrives, because Add is
            // never called with a null collection.
            collection.ThrowIfNull(nameof(collection));

            Add(ref collection, key, value);
        }

        /// <summary>
        /// Each scalar hook throws NotImplementedException by default, naming the collection type,
        /// so a JSON element of that kind fails the whole read unless the matching hook is
        /// overridden.
        /// </summary>
        protected virtual T ConvertFromBool(bool value)
        {
            throw new NotImplementedException($"Converting a boolean value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        protected virtual T ConvertFromNumber(IConvertible value)
        {
            throw new NotImplementedException($"Converting an integer to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        protected virtual T ConvertFromDouble(double value)
        {
            throw new NotImplementedException($"Converting a double-precision floating-point number to an instance of type '{typeof(TReadCollection)}' from is not implemented.");
        }

        protected virtual T ConvertFromString(string value)
        {
            throw new NotImplementedException($"Converting a string to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        protected virtual T ConvertFromDateTime(DateTime value)
        {
            throw new NotImplementedException($"Converting a date time value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        protected virtual T ConvertFromTimeSpan(TimeSpan value)
        {
            throw new NotImplementedException($"Converting a time span value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        protected virtual T ConvertFromBytes(byte[] value)
        {
            throw new NotImplementedException($"Converting an array of bytes to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        /// <summary>
        /// A JSON null element also goes through a hook rather than adding a null T, so by default
        /// a null inside the collection fails the read.
        /// </summary>
        protected virtual T ConvertFromNull()
        {
            throw new NotImplementedException($"Converting a null value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        protected sealed override bool DeserializeObject(ref TReadCollection existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            // A nested object element is read whole by the element converter's ReadJsonGeneric,
            // and the result is added under this property name.
            DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(reader, serializer));
            return true;
        }

        protected sealed override bool DeserializeArray(ref TReadCollection existingValue, string propertyName, JsonReader reader, JsonSerializer serializer)
        {
            // Array elements follow the same path as objects, through the element converter rather
            // than a scalar hook.
            DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(reader, serializer));
            return true;
        }

        protected sealed override bool DeserializeBool(ref TReadCollection existingValue, string propertyName, bool value)
        {
            // Scalars convert first and add second, so an exception thrown by a hook leaves the
            // collection without that element.
            DeserializeCollection(ref existingValue, propertyName, ConvertFromBool(value));
            return true;
        }

        protected sealed override bool DeserializeNumber(ref TReadCollection existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            DeserializeCollection(ref existingValue, propertyName, ConvertFromNumber(value));
            return true;
        }

        protected sealed override bool DeserializeDouble(ref TReadCollection existingValue, string propertyName, double value)
        {
            DeserializeCollection(ref existingValue, propertyName, ConvertFromDouble(value));
            return true;
        }

        protected sealed override bool DeserializeString(ref TReadCollection existingValue, string propertyName, string value)
        {
            DeserializeCollection(ref existingValue, propertyName, ConvertFromString(value));
            return true;
        }

        protected sealed override bool DeserializeDateTime(ref TReadCollection existingValue, string propertyName, DateTime value)
        {
            DeserializeCollection(ref existingValue, propertyName, ConvertFromDateTime(value));
            return true;
        }

        protected sealed override bool DeserializeTimeSpan(ref TReadCollection existingValue, string propertyName, TimeSpan value)
        {
            DeserializeCollection(ref existingValue, propertyName, ConvertFromTimeSpan(value));
            return true;
        }

        protected sealed override bool DeserializeBytes(ref TReadCollection existingValue, string propertyName, byte[] value)
        {
            DeserializeCollection(ref existingValue, propertyName, ConvertFromBytes(value));
            return true;
        }

        protected sealed override bool DeserializeNull(ref TReadCollection existingValue, string propertyName)
        {
            // ConvertFromNull runs before Add, so with the default hook nothing is added for a
            // null element.
            DeserializeCollection(ref existingValue, propertyName, ConvertFromNull());
            return true;
        }

        protected sealed override TReadCollection ReadJson(JsonReader reader, TReadCollection existingValue, JsonSerializer serializer)
        {
            // Sealed pass-through to the base ReadJson, so derived converters cannot change the
            // top-level read and must work through the element hooks.
            return base.ReadJson(reader, existingValue, serializer);
        }
    }
}
