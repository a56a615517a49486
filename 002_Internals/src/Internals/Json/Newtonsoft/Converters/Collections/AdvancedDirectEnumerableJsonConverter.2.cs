/*
 * Builds collections from JSON with Newtonsoft.Json by turning each incoming value into an element
 * T and handing it, with its property name, to an abstract Add. Object and array tokens are read
 * by an element converter, held either directly or behind an ISlow whose Value is read on every
 * use. Primitive tokens go through ConvertFrom hooks, which throw NotImplementedException unless a
 * subclass overrides them. The Deserialize overrides are sealed, so subclasses only supply Add and
 * the conversions they support.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Newtonsoft.Json;

using Internals.Synchronization;

namespace Internals.Json.Newtonsoft.Converters.Collections
{
    /// <summary>
    /// TReadCollection must derive from TWriteCollection, so a collection produced by reading can
    /// be used wherever the written type is expected.
    /// </summary>
    internal abstract class AdvancedDirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection, TConverter> : DirectJsonConverter<TReadCollection, TWriteCollection>
        where TReadCollection : TWriteCollection
        where TConverter : IDirectJsonConverterReader<T>
    {
        #region Constructors

        /// <summary>
        /// Keeps the element converter behind slowConverter and leaves _converter at its default.
        /// The flag then makes Converter read the wrapper's Value instead.
        /// </summary>
        private AdvancedDirectEnumerableJsonConverter(JsonType jsonType, IEqualityComparer<TReadCollection> comparer, ISlow<TConverter> slowConverter) : base(jsonType, comparer, false)
        {
            _useSlowConverter = true;
            _converter = default;
            _slowConverter = slowConverter ?? throw new ArgumentNullException(nameof(slowConverter));
        }

        /// <summary>
        /// Fills in the default equality comparer for TReadCollection, as the other protected
        /// constructor also does.
        /// </summary>
        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter) : this(jsonType, EqualityComparer<TReadCollection>.Default, slowConverter)
        {
        }

        /// <summary>
        /// Stores the converter for direct use. A null converter throws here, so this path never
        /// leaves Converter returning null.
        /// </summary>
        private AdvancedDirectEnumerableJsonConverter(JsonType jsonType, IEqualityComparer<TReadCollection> comparer, TConverter converter) : base(jsonType, comparer, false)
        {
            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            _useSlowConverter = false;
            _converter = converter;
            _slowConverter = null;
        }

        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter) : this(jsonType, EqualityComparer<TReadCollection>.Default, converter)
        {
        }

        #endregion

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TConverter _converter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<TConverter> _slowConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _useSlowConverter;

        #endregion

        #region Properties

        protected sealed override HashSet<string> PropertyNames { get; }

        #endregion

        #region Properties

        /// <summary>
        /// The choice between the two sources is fixed at construction. On the slow path,
        /// _slowConverter.Value is read on every access rather than cached here.
        /// </summary>
        protected TConverter Converter
        {
            get
            {
                if (!_useSlowConverter)
                {
                    return _converter;
                }
                else
                {
                    return _slowConverter.Value;
                }
            }
        }

        #endregion

        #region (De)Serialization

        /// <summary>
        /// A null collection throws before Add runs, so the collection must already exist when the
        /// first value arrives.
        /// </summary>
        private void DeserializeCollection(ref TReadCollection collection, string key, T value)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            Add(ref collection, key, value);
        }

        /// <summary>
        /// The collection is passed by ref, so an implementation may replace it with a new instance
        /// as well as change it. The key carries the JSON property name.
        /// </summary>
        protected abstract void Add(ref TReadCollection collection, string key, T value);

        #endregion

        #region (De)Serialization (conversion)

        /// <summary>
        /// Each ConvertFrom hook throws NotImplementedException by default, so a token kind without
        /// an override fails the read instead of adding a value.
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
        /// Called from DeserializeNull. Overriding it lets a JSON null become an element.
        /// </summary>
        protected virtual T ConvertFromNull()
        {
            throw new NotImplementedException($"Converting a null value to an instance of type '{typeof(TReadCollection)}' is not implemented.");
        }

        #endregion

        #region Newtonsoft.Json (De)Serialization

        /// <summary>
        /// Object values are read whole by the element converter, and the result is added under
        /// propertyName.
        /// </summary>
        protected sealed override bool DeserializeObject(ref TReadCollection existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(reader, serializer));

            return true;
        }

        /// <summary>
        /// Arrays take the same route as objects, so an element may itself be a JSON array read by
        /// the element converter.
        /// </summary>
        protected sealed override bool DeserializeArray(ref TReadCollection existingValue, string propertyName, JsonReader reader, JsonSerializer serializer)
        {
            DeserializeCollection(ref existingValue, propertyName, Converter.ReadJsonGeneric(reader, serializer));

            return true;
        }

        #endregion

        #region Newtonsoft.Json (De)Serialization (conversion)

        /// <summary>
        /// Primitive tokens take a separate path through the matching ConvertFrom hook, with no
        /// element converter involved.
        /// </summary>
        protected sealed override bool DeserializeBool(ref TReadCollection existingValue, string propertyName, bool value)
        {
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
            DeserializeCollection(ref existingValue, propertyName, ConvertFromNull());

            return true;
        }

        /// <summary>
        /// Sealed here so subclasses can't change how reading starts; it only forwards to the base
        /// implementation.
        /// </summary>
        protected sealed override TReadCollection ReadJson(JsonReader reader, TReadCollection existingValue, JsonSerializer serializer)
        {
            return base.ReadJson(reader, existingValue, serializer);
        }

        #endregion
    }

    /// <summary>
    /// Shorthand for the common case where one collection type is both read and written.
    /// </summary>
    internal abstract class AdvancedDirectEnumerableJsonConverter<T, TCollection, TConverter> : AdvancedDirectEnumerableJsonConverter<T, TCollection, TCollection, TConverter>
        where TConverter : IDirectJsonConverterReader<T>
    {
        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter) : base(jsonType, slowConverter)
        {
        }

        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter) : base(jsonType, converter)
        {
        }
    }
}
