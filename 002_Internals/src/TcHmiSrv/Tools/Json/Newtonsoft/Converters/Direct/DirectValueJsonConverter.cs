using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Internals.Conversions;
using Internals.Json;
using Internals.Json.Newtonsoft;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using TcHmiSrv.Core.General;
using Newtonsoft.Json;
using ValueType = TcHmiSrv.Core.General.ValueType;

namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct;

/// <summary>
/// Converter used to read and write Json data that is represented by a <see cref="Core.General.Value"/>.
/// </summary>
internal class DirectValueJsonConverter : DirectJsonCreator<Value>
{
    /// <summary>
    /// Json property name 'type'.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const string PropertyNameType = "type";

    /// <summary>
    /// Json property name 'value'.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const string PropertyNameValue = "value";

    /// <summary>
    /// Json pair reader.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ValueJsonPairReader? _pairReader;

    /// <summary>
    /// Slow direct alarm converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<DirectJsonConverter<Alarm>> _slowAlarmConverter;

    /// <summary>
    /// Slow direct event converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<DirectJsonConverter<Event>> _slowEventConverter;

    /// <summary>
    /// Slow direct message converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<DirectJsonConverter<Message>> _slowMessageConverter;

    /// <summary>
    /// Value collection converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ValueCollectionJsonConverter _valueCollectionConverter;

    /// <summary>
    /// Value dictionary converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ValueDictionaryJsonConverter _valueDictionaryConverter;

    /// <summary>
    /// Slow converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<DirectValueJsonConverter> _slowElevatedConverter = new Slow<DirectValueJsonConverter>(CreateElevatedConverter);

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectValueJsonConverter"/> class.
    /// </summary>
    /// <param name="slowAlarmConverter">The converter used to read and write alarm instances.</param>
    /// <param name="eventConverter">The converter used to read and write event instances.</param>
    /// <param name="slowMessageConverter">The converter used to read and write message instances.</param>
    /// <param name="slowValueConverter">The value converter.</param>
    /// <param name="enableAdvancedConversions">If <c>true</c> are advanced conversions from this converter enabled; otherwise, <c>false</c>.</param>
    private DirectValueJsonConverter(
        ISlow<DirectJsonConverter<Alarm>>   slowAlarmConverter,
        ISlow<DirectJsonConverter<Event>>   eventConverter,
        ISlow<DirectJsonConverter<Message>> slowMessageConverter,
        ISlow<DirectValueJsonConverter>     slowValueConverter,
        bool                                enableAdvancedConversions)
        : base(JsonType.Any)
    {
        // The alarm, event and message converters are held lazily so that converter graphs which
        // refer back to each other can be built without recursion at construction time.
        _slowAlarmConverter   = slowAlarmConverter   ?? throw new ArgumentNullException(nameof(slowAlarmConverter));
        _slowEventConverter   = eventConverter       ?? throw new ArgumentNullException(nameof(eventConverter));
        _slowMessageConverter = slowMessageConverter ?? throw new ArgumentNullException(nameof(slowMessageConverter));

        // The value converter itself is never stored; it is only handed on to the collection and
        // dictionary converters, which resolve it lazily when they first convert an element.
        if (slowValueConverter is null) throw new ArgumentNullException(nameof(slowValueConverter));

        _valueCollectionConverter = new ValueCollectionJsonConverter(slowValueConverter);
        _valueDictionaryConverter = new ValueDictionaryJsonConverter(slowValueConverter);
        // Only advanced instances get a pair reader, and its presence is what
        // AdvancedConversionsEnabled reports. The pair reader reads inner values with the elevated
        // converter, which is built with advanced conversions off, so a nested value is not
        // expected to carry its own type/value wrapper.
        _pairReader               = enableAdvancedConversions ? new ValueJsonPairReader(_slowElevatedConverter.Value) : null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectValueJsonConverter"/> class.
    /// </summary>
    private DirectValueJsonConverter()
        : this(SlowDirectJsonConverter<Alarm, DirectAlarmJsonConverter>.SlowConverter, SlowDirectJsonConverter<Event, DirectEventJsonConverter>.SlowConverter, SlowDirectJsonConverter<Message, DirectMessageJsonConverter>.SlowConverter, SlowConverter, false) { }

    /// <summary>
    /// Gets the alarm converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DirectJsonConverter<Alarm> AlarmConverter => _slowAlarmConverter.Value;

    /// <summary>
    /// Gets the event converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DirectJsonConverter<Event> EventConverter => _slowEventConverter.Value;

    /// <summary>
    /// Gets the message converter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DirectJsonConverter<Message> MessageConverter => _slowMessageConverter.Value;

    /// <summary>
    /// Gets a value indicating whether advanced conversions are enabled; otherwise, <c>false</c>.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool AdvancedConversionsEnabled => _pairReader is not null;

    /// <summary>
    /// Creates an instance of <see cref="DirectValueJsonConverter"/>.
    /// </summary>
    /// <returns>The created converter.</returns>
    private static DirectValueJsonConverter CreateConverter()
    {
        return new DirectValueJsonConverter();
    }

    /// <summary>
    /// Creates an instance of <see cref="DirectValueJsonConverter"/>.
    /// </summary>
    /// <param name="enableAdvancedConversions">If <c>true</c> does the converter support advanced conversions; otherwise, <c>false</c>.</param>
    /// <returns>The created converter.</returns>
    private static DirectValueJsonConverter CreateExtendedConverter(bool enableAdvancedConversions)
    {
        // The extended variants wire the advanced alarm, event and message converters and the
        // advanced value converter for nested elements, whatever the flag says; the flag only
        // decides whether this instance itself reads and writes the type/value wrapper.
        return new DirectValueJsonConverter(DirectAlarmJsonConverter.SlowAdvancedConverter,
            DirectEventJsonConverter.SlowAdvancedConverter,
            DirectMessageJsonConverter.SlowAdvancedConverter,
            SlowAdvancedConverter,
            enableAdvancedConversions);
    }

    /// <summary>
    /// Creates an instance of <see cref="DirectValueJsonConverter"/>.
    /// </summary>
    /// <returns>The created converter.</returns>
    private static DirectValueJsonConverter CreateElevatedConverter()
    {
        // Used as the lazy factory for the pair reader's inner converter; passing true here would
        // make each elevated converter create another elevated converter with a pair reader when
        // its value is first read.
        return CreateExtendedConverter(false);
    }

    /// <summary>
    /// Creates an instance of <see cref="DirectValueJsonConverter"/>.
    /// </summary>
    /// <returns>The created converter.</returns>
    private static DirectValueJsonConverter CreateAdvancedConverter()
    {
        return CreateExtendedConverter(true);
    }

    /// <summary>
    /// Creates a value from a Json stream.
    /// </summary>
    /// <param name="reader">The JSON stream to read.</param>
    /// <param name="serializer">The serializer that is used by the specified reader to deserialize a JSON stream.</param>
    /// <param name="valueType">The type of the value that should be created.</param>
    /// <returns>The created value.</returns>
    /// <exception cref="JsonDeserializationException">Is thrown, if the deserialized value is <c>null</c>.</exception>
    private Value CreateValue(JsonReader reader, JsonSerializer serializer, ValueType valueType)
    {
        // Events, messages and alarms are read by their own converters because a plain JSON value
        // cannot tell them apart; every other type is read generically and then converted to the
        // requested type.
        switch (valueType)
        {
            // Call advanced converter for value that need advanced conversions.
            case ValueType.Event:
                return (Value)EventConverter.ReadJsonGeneric(reader, serializer);
            case ValueType.Message:
                return (Value)MessageConverter.ReadJsonGeneric(reader, serializer);
            case ValueType.Alarm:
                return (Value)AlarmConverter.ReadJsonGeneric(reader, serializer);
            default:
            {
                // This converter reads the inner value; since its own pair reader is not involved
                // here, the inner value is read without a type/value wrapper.
                var value = ReadJsonGeneric(reader, serializer);

                if (value == null)
                {
                    // A null result is treated as malformed input rather than mapped to a Null
                    // value.
                    throw new JsonDeserializationException("Deserializing JSON failed because the value is null.", reader);
                }

                // Convert the value to the specified type.
                return value.convert(valueType);
            }
        }
    }

    /// <summary>
    /// Creates a value from a byte value.
    /// </summary>
    /// <param name="value">The byte value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromByte(byte value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a signed byte value.
    /// </summary>
    /// <param name="value">The signed byte value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromSByte(sbyte value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a character value.
    /// </summary>
    /// <param name="value">The character value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromChar(char value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a decimal value.
    /// </summary>
    /// <param name="value">The decimal value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromDecimal(decimal value)
    {
        // A decimal has no matching value type, so it is stored as the raw bytes of the decimal
        // inside a Binary value; reading it back gives a Binary, not a number.
        return new Binary(Memory.GetBytes(value));
    }

    /// <summary>
    /// Creates a value from a 16-bit signed integer value.
    /// </summary>
    /// <param name="value">The 16-bit integer value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromInt16(short value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a 16-bit unsigned integer value.
    /// </summary>
    /// <param name="value">The 16-bit integer value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromUInt16(ushort value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a 32-bit signed integer value.
    /// </summary>
    /// <param name="value">The 32-bit integer value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromInt32(int value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a 32-bit unsigned integer value.
    /// </summary>
    /// <param name="value">The 32-bit integer value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromUInt32(uint value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a 64-bit signed integer value.
    /// </summary>
    /// <param name="value">The 64-bit integer value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromInt64(long value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a 64-bit unsigned integer value.
    /// </summary>
    /// <param name="value">The 64-bit integer value.</param>
    /// <returns>The created value.</returns>
    private static Value CreateFromUInt64(ulong value)
    {
        return value;
    }

    /// <summary>
    /// Creates a value from a collection of other values.
    /// </summary>
    /// <param name="values">The values of the collection.</param>
    /// <returns>The created collection value.</returns>
    private static Value CreateFromCollection(IEnumerable<Value> values)
    {
        // An empty input yields an empty Collection value, not Null.
        var collection = new Core.General.Value { Type = ValueType.Collection };

        foreach (var value in values)
        {
            collection.add(value);
        }

        return collection;
    }

    /// <summary>
    /// Creates a value from a dictionary of other values.
    /// </summary>
    /// <param name="values">The values of the dictionary.</param>
    /// <returns>The created dictionary value.</returns>
    private static Value CreateFromDictionary(IDictionary<string, Value> values)
    {
        // Keys are inserted in enumeration order; how a repeated key is handled depends on insert.
        var dictionary = new Core.General.Value { Type = ValueType.Dictionary };

        foreach (var value in values)
        {
            dictionary.insert(value.Key, value.Value);
        }

        return dictionary;
    }

    /// <summary>
    /// Serializes the specified value to a JSON stream.
    /// </summary>
    /// <param name="writer">The JSON stream where the serializer writes the JSON data.</param>
    /// <param name="value">The value that should be serialized.</param>
    /// <param name="serializer">The serializer that is used by the specified writer to serialize the value to a JSON stream.</param>
    /// <param name="advancedConversionsEnabled">Specifies whether advanced conversions are enabled.</param>
    /// <exception cref="ArgumentNullException">
    /// <list type="bullet">
    /// <item><paramref name="writer"/> is <c>null</c>.</item>
    /// <item><paramref name="value"/> is <c>null</c>.</item>
    /// </list>
    /// </exception>
    /// <exception cref="JsonWriterException">The type of the specified value is not supported.</exception>
    private void Serialize(JsonWriter writer, Value value, JsonSerializer serializer, bool advancedConversionsEnabled)
    {
        if (writer == null) throw new ArgumentNullException(nameof(writer));
        // The parameter name passed is the JSON property name "value", which happens to equal the
        // parameter name.
        if (value  == null) throw new ArgumentNullException(PropertyNameValue);

        var valueType = value.Type;

        if (advancedConversionsEnabled)
        {
            writer.WriteStartObject();
            // With advanced conversions every value is wrapped as {"type": n, "value": ...}, where
            // n is the integer of the ValueType enum, so the reader can restore the exact type;
            // for example an Int would be written with the enum's integer and its number.
            writer.Write(PropertyNameType, Convert.ToInt32(valueType, CultureInfo.InvariantCulture));
            writer.WritePropertyName(PropertyNameValue);
        }

        // NOTE: Make sure that WriteEnd is called at the bottom of this method for all supported types.
        switch (valueType)
        {
            // Each case must write exactly one JSON value so that the wrapper object opened above
            // stays balanced when WriteEndObject runs below.
            case ValueType.Null:
            {
                writer.WriteNull();
                break;
            }
            case ValueType.Bool:
            {
                writer.Write((bool)value);
                break;
            }
            case ValueType.Int:
            {
                writer.Write((int)value);
                break;
            }
            case ValueType.Lreal:
            {
                writer.Write((double)value);
                break;
            }
            case ValueType.String:
            {
                writer.Write((string)value);
                break;
            }
            case ValueType.Collection:
            {
                _valueCollectionConverter.WriteJsonGeneric(writer, value, serializer);
                break;
            }
            case ValueType.Dictionary:
            // A Symbol is written like a dictionary, so when read back without the wrapper it
            // comes back as a Dictionary.
            case ValueType.Symbol:
            {
                _valueDictionaryConverter.WriteJsonGeneric(writer, value, serializer);
                break;
            }
            case ValueType.Binary:
            {
                var binary = (Binary)value;
                writer.Write(binary.Data);
                break;
            }
            case ValueType.Long:
            {
                writer.Write((long)value);
                break;
            }
            case ValueType.Timestamp:
            {
                writer.Write((DateTime)(Timestamp)value);
                break;
            }
            case ValueType.Timespan:
            {
                writer.Write((TimeSpan)(Timespan)value);
                break;
            }
            // Call advanced converter for values that need advanced conversions.
            case ValueType.Event:
                EventConverter.WriteJsonGeneric(writer, (Event)value, serializer);
                break;
            case ValueType.Message:
                MessageConverter.WriteJsonGeneric(writer, (Message)value, serializer);
                break;
            case ValueType.Alarm:
                AlarmConverter.WriteJsonGeneric(writer, (Alarm)value, serializer);
                break;
            // Throw an exception, if the specified value type is not supported.
            case ValueType.Reference:
                // Reference values cannot be written and abort serialization, even after the
                // wrapper object has been opened.
                throw new JsonWriterException($"Serializing JSON failed because the type of the specified value is not supported: {valueType}", writer.Path, null);
            default:
                throw new JsonWriterException("Serializing JSON failed because the type of the specified value is invalid.", writer.Path, null);
        }

        if (advancedConversionsEnabled)
        {
            writer.WriteEndObject();
        }
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromBool(bool value)
    {
        return value;
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromDouble(double value)
    {
        return value;
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromString(string value)
    {
        return value;
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromDateTime(DateTime value)
    {
        return (Timestamp)value;
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromTimeSpan(TimeSpan value)
    {
        return (Timespan)value;
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromBytes(byte[] value)
    {
        return (Binary)value;
    }

    /// <inheritdoc />
    protected override Value CreateFromNull()
    {
        // A JSON null becomes a Value in its default state rather than a null reference.
        return new Core.General.Value();
    }

    /// <inheritdoc />
    protected sealed override void Serialize(JsonWriter writer, Value value, JsonSerializer serializer)
    {
        if (writer == null) throw new ArgumentNullException(nameof(writer));
        if (value  == null) throw new ArgumentNullException(PropertyNameValue);

        var advancedConversionsEnabled = AdvancedConversionsEnabled;

        Serialize(writer, value, serializer, advancedConversionsEnabled);
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromObject(JsonReader reader, JsonSerializer serializer)
    {
        if (!AdvancedConversionsEnabled)
        {
            // Without advanced conversions every JSON object is read as a plain dictionary, so
            // objects written with a type/value wrapper come back as a dictionary with those two
            // keys.
            return CreateFromDictionary(_valueDictionaryConverter.ReadJsonGeneric(reader, serializer));
        }

        // The pair reader expects the type property before or alongside the value property as
        // defined by the base JsonPairReader.
        return _pairReader!.ReadPair(reader, serializer);
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromArray(JsonReader reader, JsonSerializer serializer)
    {
        return CreateFromCollection(_valueCollectionConverter.ReadJsonGeneric(reader, serializer));
    }

    /// <inheritdoc />
    protected sealed override Value CreateFromNumber(IConvertible value)
    {
        if (value == null)
        {
            throw new ArgumentException("The specified value cannot be null.", PropertyNameValue);
        }

        // Integers are narrowed to the smallest signed or unsigned type that holds them, so the
        // stored type depends on the magnitude, not on the JSON source: 100 becomes a 16-bit
        // value, 70000 a 32-bit value and 5000000000 a 64-bit value.
        var typeCode = value.GetTypeCode();

        switch (typeCode)
        {
            // Byte, SByte and Char are kept at their own width and are not widened.
            case TypeCode.Byte:
            {
                var byteValue = Convert.ToByte(value, CultureInfo.InvariantCulture);
                return CreateFromByte(byteValue);
            }
            case TypeCode.Char:
            {
                var charValue = Convert.ToChar(value, CultureInfo.InvariantCulture);
                return CreateFromChar(charValue);
            }
            case TypeCode.Decimal:
            {
                var decimalValue = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return CreateFromDecimal(decimalValue);
            }
            case TypeCode.Int16:
            {
                var int16Value = Convert.ToInt16(value, CultureInfo.InvariantCulture);
                return CreateFromInt16(int16Value);
            }
            case TypeCode.Int32:
            {
                var int32Value = Convert.ToInt32(value, CultureInfo.InvariantCulture);

                // Check if the signed integer value can be represented by a 16-bit signed integer.
                if (int32Value is >= short.MinValue and <= short.MaxValue)
                {
                    return CreateFromInt16((short)int32Value);
                }

                return CreateFromInt32(int32Value);
            }
            case TypeCode.Int64:
            {
                var int64Value = Convert.ToInt64(value, CultureInfo.InvariantCulture);

                // Check if the signed integer values can be represented by a 32-bit signed integer.
                if (int64Value is >= int.MinValue and <= int.MaxValue)
                {
                    // Check if the signed integer value can be represented by a 16-bit signed integer.
                    if (int64Value is >= short.MinValue and <= short.MaxValue)
                    {
                        return CreateFromInt16((short)int64Value);
                    }

                    return CreateFromInt32((int)int64Value);
                }

                return CreateFromInt64(int64Value);
            }
            case TypeCode.SByte:
            {
                var sbyteValue = Convert.ToSByte(value, CultureInfo.InvariantCulture);
                return CreateFromSByte(sbyteValue);
            }
            case TypeCode.UInt16:
            {
                var uint16Value = Convert.ToUInt16(value, CultureInfo.InvariantCulture);
                return CreateFromUInt16(uint16Value);
            }
            case TypeCode.UInt32:
            {
                var uint32Value = Convert.ToUInt32(value, CultureInfo.InvariantCulture);

                // Check if the unsigned integer value can be represented by a 16-bit unsigned integer.
                if (uint32Value <= ushort.MaxValue)
                {
                    return CreateFromUInt16((ushort)uint32Value);
                }

                return CreateFromUInt32(uint32Value);
            }
            case TypeCode.UInt64:
            {
                var uint64Value = Convert.ToUInt64(value, CultureInfo.InvariantCulture);

                // Check if the unsigned integer values can be represented by a 32-bit unsigned integer.
                if (uint64Value <= uint.MaxValue)
                {
                    // Check if the unsigned integer value can be represented by a 16-bit unsigned integer.
                    if (uint64Value <= ushort.MaxValue)
                    {
                        return CreateFromUInt16((ushort)uint64Value);
                    }

                    return CreateFromUInt32((uint)uint64Value);
                }

                return CreateFromUInt64(uint64Value);
            }
            default:
            {
                // Floating point type codes are not handled here; doubles arrive through
                // CreateFromDouble.
                throw new InvalidCastException(string.Format(CultureInfo.CurrentCulture, "Cannot convert an instance of type '{0}' to a numeric type.", typeCode));
            }
        }
    }

    /// <summary>
    /// Gets the slow converter.
    /// </summary>
    public static Slow<DirectValueJsonConverter> SlowConverter { get; } = new(CreateConverter);

    /// <summary>
    /// Gets the slow advanced converter.
    /// </summary>
    public static Slow<DirectValueJsonConverter> SlowAdvancedConverter { get; } = new(CreateAdvancedConverter);

    /// <summary>
    /// Gets the advanced converter.
    /// </summary>
    public static DirectValueJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

    /// <summary>
    /// Class that converts JSON data into a <see cref="Core.General.Value"/> and vice versa.
    /// </summary>
    private sealed class ValueCollectionJsonConverter : AdvancedDirectCollectionJsonConverter<Value, DirectValueJsonConverter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueCollectionJsonConverter"/> class.
        /// </summary>
        /// <param name="slowConverter">The slow value converter.</param>
        public ValueCollectionJsonConverter(ISlow<DirectValueJsonConverter> slowConverter) : base(slowConverter) { }

        /// <inheritdoc />
        protected override Value ConvertFromBool(bool value)
        {
            return Converter.CreateFromBool(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromNumber(IConvertible value)
        {
            return Converter.CreateFromNumber(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromDouble(double value)
        {
            return Converter.CreateFromDouble(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromString(string value)
        {
            return Converter.CreateFromString(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromDateTime(DateTime value)
        {
            return Converter.CreateFromDateTime(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromTimeSpan(TimeSpan value)
        {
            return Converter.CreateFromTimeSpan(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromBytes(byte[] value)
        {
            return Converter.CreateFromBytes(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromNull()
        {
            return Converter.CreateFromNull();
        }
    }

    /// <summary>
    /// Class that converts JSON data into a <see cref="Core.General.Value"/> and vice versa.
    /// </summary>
    private sealed class ValueDictionaryJsonConverter : AdvancedDirectDictionaryJsonConverter<Value, DirectValueJsonConverter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueDictionaryJsonConverter"/> class.
        /// </summary>
        /// <param name="slowConverter">The slow value converter.</param>
        public ValueDictionaryJsonConverter(ISlow<DirectValueJsonConverter> slowConverter) : base(slowConverter) { }

        /// <inheritdoc />
        protected override Value ConvertFromBool(bool value)
        {
            return Converter.CreateFromBool(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromNumber(IConvertible value)
        {
            return Converter.CreateFromNumber(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromDouble(double value)
        {
            return Converter.CreateFromDouble(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromString(string value)
        {
            return Converter.CreateFromString(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromDateTime(DateTime value)
        {
            return Converter.CreateFromDateTime(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromTimeSpan(TimeSpan value)
        {
            return Converter.CreateFromTimeSpan(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromBytes(byte[] value)
        {
            return Converter.CreateFromBytes(value);
        }

        /// <inheritdoc />
        protected override Value ConvertFromNull()
        {
            return Converter.CreateFromNull();
        }
    }

    /// <summary>
    /// Json pair reader of values 
    /// </summary>
    private sealed class ValueJsonPairReader : JsonPairReader<ValueType?, Value>
    {
        /// <summary>
        /// Error message displayed when an unexpected Json token type was found but an <see cref="int"/> was expected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ErrorMessageUnexpectedTokenInteger = "Deserializing JSON failed because of an unexpected JSON token where an integer was expected: ";

        /// <summary>
        /// The <see cref="DirectValueJsonConverter"/> used for creating the value.
        /// </summary>
        private readonly DirectValueJsonConverter _converter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueJsonPairReader"/> class.
        /// </summary>
        /// <param name="converter">The <see cref="DirectValueJsonConverter"/> used for creating the value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="converter"/> is <c>null</c>.</exception>
        public ValueJsonPairReader(DirectValueJsonConverter converter)
            : base(PropertyNameType, PropertyNameValue) 
        {
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
        }

        /// <inheritdoc />
        protected override bool Equals(ValueType? x, ValueType? y)
        {
            // Two missing types compare equal, as do two identical enum values.
            return Nullable.Equals(x, y);
        }

        /// <inheritdoc />
        /// <exception cref="JsonDeserializationException">the token type is unexpected.</exception>
        protected override ValueType? ReadType(JsonReader reader)
        {
            var type = reader.TokenType;

            // The type must be a JSON integer; a string name of the enum is rejected.
            if (type != JsonToken.Integer)
            {
                throw new JsonDeserializationException(ErrorMessageUnexpectedTokenInteger + type, reader);
            }

            var value = reader.GetInt32();
            // The integer is cast without a range check, so an unknown number yields an undefined
            // ValueType that falls to the generic read and is then passed to convert.
            return (ValueType)value;
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is <c>null</c>.</exception>
        protected override Value ReadValue(JsonReader reader, JsonSerializer serializer, ValueType? type)
        {
            if (type == null)
            {
                // Reached when the value property is processed without a preceding type.
                throw new ArgumentNullException(nameof(type));
            }

            return _converter.CreateValue(reader, serializer, type.Value);
        }
    }
}
