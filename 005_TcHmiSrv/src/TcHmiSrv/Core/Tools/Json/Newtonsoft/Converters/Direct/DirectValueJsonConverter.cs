/*
 * Reads and writes Value instances as JSON, choosing the path by ValueType: scalars go straight to
 * the writer, vectors through a nested collection converter, maps and structs through a nested
 * dictionary converter, and events, messages and alarms through their own converters held in ISlow
 * wrappers. An instance has advanced conversions on exactly when it owns a ValueJsonPairReader; it
 * then writes each value as an object with an integer "type" and a "value" property and reads
 * objects back as such pairs. The inner value is read by an elevated instance that uses the
 * advanced child converters but adds no pair layer itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
    using Internals.Json.Newtonsoft.Extensions;

    internal sealed class DirectValueJsonConverter : Internals.Json.Newtonsoft.Converters.DirectJsonCreator<Value>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameType = "type";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameValue = "value";

        /// <summary>
        /// Stores the alarm, event and message converters for later lookup. slowValueConverter is
        /// not stored; it goes to the nested collection and dictionary converters, which use it for
        /// every element, so it decides whether elements carry type/value pairs. Only an instance
        /// built with enableAdvancedConversions set to true gets a pair reader.
        /// </summary>
        private DirectValueJsonConverter(Internals.Synchronization.ISlow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Alarm>> slowAlarmConverter, Internals.Synchronization.ISlow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Event>> eventConverter, Internals.Synchronization.ISlow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Message>> slowMessageConverter, Internals.Synchronization.ISlow<DirectValueJsonConverter> slowValueConverter, bool enableAdvancedConversions)
            : base(Internals.Json.JsonType.Any)
        {
            _slowAlarmConverter = slowAlarmConverter ?? throw new ArgumentNullException(nameof(slowAlarmConverter));
            _slowEventConverter = eventConverter ?? throw new ArgumentNullException(nameof(eventConverter));
            _slowMessageConverter = slowMessageConverter ?? throw new ArgumentNullException(nameof(slowMessageConverter));
            ArgumentNullExceptionExtensions.ThrowIfNull(slowValueConverter, nameof(slowValueConverter));
            _valueCollectionConverter = new ValueCollectionJsonConverter(slowValueConverter);
            _valueDictionaryConverter = new ValueDictionaryJsonConverter(slowValueConverter);
            // The field initializer for _slowElevatedConverter has already run, so its Value is
            // usable here. The elevated converter is built with advanced conversions off, so
            // obtaining it creates no further pair reader.
            _pairReader = enableAdvancedConversions ? new ValueJsonPairReader(_slowElevatedConverter.Value) : null;
        }

        /// <summary>
        /// Builds the default instance from the plain child converters of SlowDirectJsonConverter
        /// and uses the static SlowConverter for elements, so neither a value nor its elements are
        /// wrapped in pairs.
        /// </summary>
        private DirectValueJsonConverter()
            : this(SlowDirectJsonConverter<Alarm, DirectAlarmJsonConverter>.SlowConverter, SlowDirectJsonConverter<Event, DirectEventJsonConverter>.SlowConverter, SlowDirectJsonConverter<Message, DirectMessageJsonConverter>.SlowConverter, SlowConverter, false)
        {
        }


        public static Internals.Synchronization.Slow<DirectValueJsonConverter> SlowConverter { get; } = new Internals.Synchronization.Slow<DirectValueJsonConverter>(CreateConverter);

        public static Internals.Synchronization.Slow<DirectValueJsonConverter> SlowAdvancedConverter { get; } = new Internals.Synchronization.Slow<DirectValueJsonConverter>(CreateAdvancedConverter);

        /// <summary>
        /// Built during static initialization, where it reads SlowAdvancedConverter; static
        /// initializers run in textual order, so that property is already assigned. This is a
        /// separate object from the instance SlowAdvancedConverter hands out, and its nested
        /// converters use that other instance for elements.
        /// </summary>
        public static DirectValueJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Alarm> AlarmConverter => _slowAlarmConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Event> EventConverter => _slowEventConverter.Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Message> MessageConverter => _slowMessageConverter.Value;

        /// <summary>
        /// Derived from the pair reader rather than stored as a separate flag, so the two cannot
        /// disagree.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool AdvancedConversionsEnabled => _pairReader is not null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ValueJsonPairReader? _pairReader;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Internals.Synchronization.ISlow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Alarm>> _slowAlarmConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Internals.Synchronization.ISlow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Event>> _slowEventConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Internals.Synchronization.ISlow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<Message>> _slowMessageConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ValueCollectionJsonConverter _valueCollectionConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ValueDictionaryJsonConverter _valueDictionaryConverter;

        /// <summary>
        /// Every instance gets this wrapper, but only the constructor reads it, and only for an
        /// advanced instance, where the result becomes the pair reader's target.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Internals.Synchronization.ISlow<DirectValueJsonConverter> _slowElevatedConverter = new Internals.Synchronization.Slow<DirectValueJsonConverter>(CreateElevatedConverter);

        private static DirectValueJsonConverter CreateConverter()
            => new DirectValueJsonConverter();

        /// <summary>
        /// Shared by the advanced and elevated instances: children and elements always come from
        /// the advanced converters, and only the flag decides whether this instance itself writes
        /// and reads pairs.
        /// </summary>
        private static DirectValueJsonConverter CreateExtendedConverter(bool enableAdvancedConversions)
            => new DirectValueJsonConverter(DirectAlarmJsonConverter.SlowAdvancedConverter, DirectEventJsonConverter.SlowAdvancedConverter, DirectMessageJsonConverter.SlowAdvancedConverter, SlowAdvancedConverter, enableAdvancedConversions);

        private static DirectValueJsonConverter CreateElevatedConverter()
            => CreateExtendedConverter(enableAdvancedConversions: false);

        private static DirectValueJsonConverter CreateAdvancedConverter()
            => CreateExtendedConverter(enableAdvancedConversions: true);

        /// <summary>
        /// Called by the pair reader with the type taken from the pair. Events, messages and alarms
        /// are read by their own converters. Any other value is read by this instance's generic
        /// read and then moved to the declared type by ChangeType, because CreateFromNumber may
        /// have narrowed it; for example, an Int64 of 5 passed to CreateFromNumber comes back as
        /// Int16.
        /// </summary>
        private Value CreateValue(global::Newtonsoft.Json.JsonReader reader, global::Newtonsoft.Json.JsonSerializer? serializer, ValueType valueType)
        {
            switch (valueType)
            {
                case ValueType.Event:
                    return (Value)EventConverter.ReadJsonGeneric(reader, serializer);

                case ValueType.Message:
                    return (Value)MessageConverter.ReadJsonGeneric(reader, serializer);

                case ValueType.Alarm:
                    return (Value)AlarmConverter.ReadJsonGeneric(reader, serializer);

                default:
                    // A null result cannot be retyped, so it is reported as a deserialization
                    // error, with the reader passed along.
                    var value = ReadJsonGeneric(reader, serializer) ?? throw new Internals.Json.Newtonsoft.JsonDeserializationException("Deserializing JSON failed because the value is null.", reader);
                    value.ChangeType(valueType);
                    return value;
            }
        }

        /// <summary>
        /// These factories take the numbers CreateFromNumber has already narrowed and rely on
        /// Value's conversion from each primitive type.
        /// </summary>
        private static Value CreateFromByte(byte value)
            => (Value)value;

        private static Value CreateFromSByte(sbyte value)
            => (Value)value;

        private static Value CreateFromChar(char value)
            => (Value)value;

        private static Value CreateFromDecimal(decimal value)
            => (Value)value;

        private static Value CreateFromInt16(short value)
            => (Value)value;

        private static Value CreateFromUInt16(ushort value)
            => (Value)value;

        private static Value CreateFromInt32(int value)
            => (Value)value;

        private static Value CreateFromUInt32(uint value)
            => (Value)value;

        private static Value CreateFromInt64(long value)
            => (Value)value;

        private static Value CreateFromUInt64(ulong value)
            => (Value)value;

        /// <summary>
        /// Collections and dictionaries produced by the nested converters become Value instances
        /// through Value's own constructors.
        /// </summary>
        private static Value CreateFromCollection(IEnumerable<Value> values)
            => new Value(values);

        private static Value CreateFromDictionary(IDictionary<string, Value> values)
            => new Value(values);

        /// <summary>
        /// With advancedConversionsEnabled set, the output is an object holding "type" (the
        /// ValueType as an integer) and "value" (the payload); otherwise only the payload is
        /// written.
        /// </summary>
        private void Serialize(global::Newtonsoft.Json.JsonWriter writer, Value value, global::Newtonsoft.Json.JsonSerializer? serializer, bool advancedConversionsEnabled)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(writer, nameof(writer));
            ArgumentNullExceptionExtensions.ThrowIfNull(value, PropertyNameValue);

            var type = value.Type;

            if (advancedConversionsEnabled)
            {
                writer.WriteStartObject();
                // The type is written as an integer so that ValueJsonPairReader.ReadType, which
                // accepts only integer tokens, can read it back.
                writer.Write(PropertyNameType, Convert.ToInt32(type, CultureInfo.InvariantCulture));
                writer.WritePropertyName(PropertyNameValue);
            }

            switch (type)
            {
                case ValueType.Null:
                    writer.WriteNull();
                    break;

                case ValueType.Bool:
                    writer.Write(value.GetBool());
                    break;

                case ValueType.Int32:
                    writer.Write(value.GetInt32());
                    break;

                case ValueType.Double:
                    writer.Write(value.GetDouble());
                    break;

                case ValueType.String:
                    writer.Write(value.GetString());
                    break;

                case ValueType.Vector:
                    // For the advanced and elevated instances, each element goes through
                    // SlowAdvancedConverter and gets its own pair; the default instance writes
                    // elements plain.
                    _valueCollectionConverter.WriteJsonGeneric(writer, value, serializer);
                    break;

                // Maps and structs both become a JSON object, so without the pair's type the JSON
                // alone does not tell them apart on reading.
                case ValueType.Map:
                case ValueType.Struct:
                    _valueDictionaryConverter.WriteJsonGeneric(writer, value, serializer);
                    break;

                case ValueType.Binary:
                    writer.Write(value.GetBytes());
                    break;

                case ValueType.Int64:
                    writer.Write(value.GetInt64());
                    break;

                case ValueType.DateTime:
                    writer.Write(value.GetDateTime());
                    break;

                case ValueType.TimeSpan:
                    writer.Write(value.GetTimeSpan(), serializer);
                    break;

                case ValueType.UInt64:
                    var valueUInt64 = value.GetUInt64();
                    // When the serializer is a TcHmiJsonSerializer with NumericString Int64 parse
                    // handling, the number is written as a JSON string, so 18446744073709551615
                    // becomes "18446744073709551615". Any other serializer, or none, gets a bare
                    // number.
                    if (serializer is TcHmiJsonSerializer tcHmiJsonSerializer && tcHmiJsonSerializer.Int64ParseHandling == Int64ParseHandling.NumericString)
                    {
                        writer.Write(valueUInt64.ToString());
                    }
                    else
                    {
                        writer.Write(valueUInt64);
                    }
                    break;

                case ValueType.UInt32:
                    writer.Write(value.GetUInt32());
                    break;

                // Events, messages and alarms are converted from Value to their own types and
                // written by their dedicated converters. For the advanced and elevated instances,
                // those are the advanced converters.
                case ValueType.Event:
                    EventConverter.WriteJsonGeneric(writer, (Event)value, serializer);
                    break;

                case ValueType.Message:
                    MessageConverter.WriteJsonGeneric(writer, (Message)value, serializer);
                    break;

                case ValueType.Alarm:
                    AlarmConverter.WriteJsonGeneric(writer, (Alarm)value, serializer);
                    break;

                // Any is not a concrete type and cannot be written; the default case catches
                // numbers outside the listed ValueType members.
                case ValueType.Any:
                    throw new global::Newtonsoft.Json.JsonWriterException("Serializing JSON failed because the type of the specified value is not supported: " + type, writer.Path, innerException: null);

                default:
                    throw new global::Newtonsoft.Json.JsonWriterException("Serializing JSON failed because the type of the specified value is invalid.", writer.Path, innerException: null);
            }

            // Closes the object opened before the switch, completing the type/value pair.
            if (advancedConversionsEnabled)
            {
                writer.WriteEndObject();
            }
        }

        protected override Value CreateFromBool(bool value)
            => (Value)value;

        protected override Value CreateFromDouble(double value)
            => (Value)value;

        protected override Value CreateFromString(string value)
            => (Value)value;

        protected override Value CreateFromDateTime(DateTime value)
            => (Value)value;

        protected override Value CreateFromTimeSpan(TimeSpan value)
            => (Value)value;

        protected override Value CreateFromBytes(byte[] value)
            => (Value)value;

        protected override Value CreateFromNull()
            => new Value();

        /// <summary>
        /// A Value holding raw JSON text is either reparsed with ToValue and written again through
        /// this method, or copied verbatim. Reparsing happens when pairs are needed or the
        /// serializer indents. Every other value goes to the private overload, with the advanced
        /// flag read once.
        /// </summary>
        protected override void Serialize(global::Newtonsoft.Json.JsonWriter writer, Value value, global::Newtonsoft.Json.JsonSerializer? serializer)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(writer, nameof(writer));
            ArgumentNullExceptionExtensions.ThrowIfNull(value, PropertyNameValue);

            var advancedConversionsEnabled = AdvancedConversionsEnabled;
            if (value.ContainsJson)
            {
                if (advancedConversionsEnabled || (serializer is not null && serializer.Formatting == global::Newtonsoft.Json.Formatting.Indented))
                {
                    // Convert the JSON value back to a Value instance so that it is
                    // formatted properly.
                    Serialize(writer, value.ToValue(), serializer);
                }
                else
                {
                    // Write the original JSON value as is.
                    writer.WriteRawValue(value.GetString());
                }
            }
            else
            {
                Serialize(writer, value, serializer, advancedConversionsEnabled);
            }
        }

        /// <summary>
        /// In advanced mode, every JSON object is read as a type/value pair rather than as a
        /// dictionary; otherwise the object becomes a dictionary Value.
        /// </summary>
        protected override Value CreateFromObject(global::Newtonsoft.Json.JsonReader reader, global::Newtonsoft.Json.JsonSerializer? serializer)
        {
            if (AdvancedConversionsEnabled)
            {
                return _pairReader!.ReadPair(reader, serializer);
            }

            return CreateFromDictionary(_valueDictionaryConverter.ReadJsonGeneric(reader, serializer));
        }

        /// <summary>
        /// Arrays are read the same way in every mode; the collection converter's element converter
        /// decides whether the elements are read as pairs.
        /// </summary>
        protected override Value CreateFromArray(global::Newtonsoft.Json.JsonReader reader, global::Newtonsoft.Json.JsonSerializer? serializer)
            => CreateFromCollection(_valueCollectionConverter.ReadJsonGeneric(reader, serializer));

        /// <summary>
        /// Narrows integers to the smallest fitting type of at least 16 bits: signed Int32 and
        /// Int64 inputs become Int16, Int32 or Int64, and unsigned UInt32 and UInt64 inputs become
        /// UInt16, UInt32 or UInt64. For example, an Int64 of 70000 is outside the Int16 range but
        /// within Int32, so it becomes Int32; an Int64 of -5 becomes Int16; and a UInt64 of 300
        /// becomes UInt16. Byte, SByte, Char, Decimal, Int16 and UInt16 keep their type.
        /// </summary>
        protected override Value CreateFromNumber(IConvertible value)
        {
            if (value is null)
            {
                throw new ArgumentException("The specified value cannot be null.", PropertyNameValue);
            }

            var typeCode = value.GetTypeCode();
            switch (typeCode)
            {
                case TypeCode.Byte:
                    return CreateFromByte(Convert.ToByte(value, CultureInfo.InvariantCulture));

                case TypeCode.Char:
                    return CreateFromChar(Convert.ToChar(value, CultureInfo.InvariantCulture));

                case TypeCode.Decimal:
                    return CreateFromDecimal(Convert.ToDecimal(value, CultureInfo.InvariantCulture));

                case TypeCode.Int16:
                    return CreateFromInt16(Convert.ToInt16(value, CultureInfo.InvariantCulture));

                case TypeCode.Int32:
                    var valueInt32 = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    if (valueInt32 >= short.MinValue && valueInt32 <= short.MaxValue)
                    {
                        return CreateFromInt16((short)valueInt32);
                    }
                    return CreateFromInt32(valueInt32);

                case TypeCode.Int64:
                    var valueInt64 = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    if (valueInt64 >= int.MinValue && valueInt64 <= int.MaxValue)
                    {
                        if (valueInt64 >= short.MinValue && valueInt64 <= short.MaxValue)
                        {
                            return CreateFromInt16((short)valueInt64);
                        }
                        return CreateFromInt32((int)valueInt64);
                    }
                    return CreateFromInt64(valueInt64);

                case TypeCode.SByte:
                    return CreateFromSByte(Convert.ToSByte(value, CultureInfo.InvariantCulture));

                case TypeCode.UInt16:
                    return CreateFromUInt16(Convert.ToUInt16(value, CultureInfo.InvariantCulture));

                case TypeCode.UInt32:
                    var valueUInt32 = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                    if (valueUInt32 <= ushort.MaxValue)
                    {
                        return CreateFromUInt16((ushort)valueUInt32);
                    }
                    return CreateFromUInt32(valueUInt32);

                case TypeCode.UInt64:
                    var valueUInt64 = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                    if (valueUInt64 <= uint.MaxValue)
                    {
                        if (valueUInt64 <= ushort.MaxValue)
                        {
                            return CreateFromUInt16((ushort)valueUInt64);
                        }
                        return CreateFromUInt32((uint)valueUInt64);
                    }
                    return CreateFromUInt64(valueUInt64);

                default:
                    // Any other type code, such as Single, Double or String, raises
                    // InvalidCastException naming the code.
                    throw new InvalidCastException(string.Format(CultureInfo.CurrentCulture, "Cannot convert an instance of type '{0}' to a numeric type.", typeCode));
            }
        }

        /// <summary>
        /// Reads and writes JSON arrays of Value. Each primitive callback forwards to the matching
        /// factory of the Converter the base exposes for slowConverter, so array elements get the
        /// same number narrowing as top-level values. Because it is nested, it can call those
        /// protected factories.
        /// </summary>
        private sealed class ValueCollectionJsonConverter : Internals.Json.Newtonsoft.Converters.Collections.AdvancedDirectCollectionJsonConverter<Value, DirectValueJsonConverter>
        {
            public ValueCollectionJsonConverter(Internals.Synchronization.ISlow<DirectValueJsonConverter> slowConverter)
                : base(slowConverter)
            {
            }

            protected override Value ConvertFromBool(bool value)
                => Converter.CreateFromBool(value);

            protected override Value ConvertFromNumber(IConvertible value)
                => Converter.CreateFromNumber(value);

            protected override Value ConvertFromDouble(double value)
                => Converter.CreateFromDouble(value);

            protected override Value ConvertFromString(string value)
                => Converter.CreateFromString(value);

            protected override Value ConvertFromDateTime(DateTime value)
                => Converter.CreateFromDateTime(value);

            protected override Value ConvertFromTimeSpan(TimeSpan value)
                => Converter.CreateFromTimeSpan(value);

            protected override Value ConvertFromBytes(byte[] value)
                => Converter.CreateFromBytes(value);

            protected override Value ConvertFromNull()
                => Converter.CreateFromNull();
        }

        /// <summary>
        /// Uses the same forwarding as the collection converter, for JSON objects read into
        /// string-keyed dictionaries of Value.
        /// </summary>
        private sealed class ValueDictionaryJsonConverter : Internals.Json.Newtonsoft.Converters.Collections.AdvancedDirectDictionaryJsonConverter<Value, DirectValueJsonConverter>
        {
            public ValueDictionaryJsonConverter(Internals.Synchronization.ISlow<DirectValueJsonConverter> slowConverter)
                : base(slowConverter)
            {
            }

            protected override Value ConvertFromBool(bool value)
                => Converter.CreateFromBool(value);

            protected override Value ConvertFromNumber(IConvertible value)
                => Converter.CreateFromNumber(value);

            protected override Value ConvertFromDouble(double value)
                => Converter.CreateFromDouble(value);

            protected override Value ConvertFromString(string value)
                => Converter.CreateFromString(value);

            protected override Value ConvertFromDateTime(DateTime value)
                => Converter.CreateFromDateTime(value);

            protected override Value ConvertFromTimeSpan(TimeSpan value)
                => Converter.CreateFromTimeSpan(value);

            protected override Value ConvertFromBytes(byte[] value)
                => Converter.CreateFromBytes(value);

            protected override Value ConvertFromNull()
                => Converter.CreateFromNull();
        }

        /// <summary>
        /// Reads one advanced-mode object. The base receives the "type" and "value" property names
        /// and a null starting type; ReadType parses a ValueType, and ReadValue passes that type
        /// and the reader to the converter's CreateValue.
        /// </summary>
        private sealed class ValueJsonPairReader : Internals.Json.Newtonsoft.JsonPairReader<ValueType?, Value>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const string ErrorMessageUnexpectedTokenInteger = "Deserializing JSON failed because of an unexpected JSON token where an integer was expected: ";

            private readonly DirectValueJsonConverter _converter;

            public ValueJsonPairReader(DirectValueJsonConverter converter)
                : base(PropertyNameType, PropertyNameValue, default(ValueType?))
            {
                _converter = converter ?? throw new ArgumentNullException(nameof(converter));
            }

            /// <summary>
            /// Nullable.Equals treats two nulls as equal and a null as unequal to any type.
            /// </summary>
            protected override bool Equals(ValueType? x, ValueType? y)
                => Nullable.Equals(x, y);

            /// <summary>
            /// Only an integer token is accepted, matching how Serialize writes the type; a quoted
            /// number fails, and the message names the token type found.
            /// </summary>
            protected override ValueType? ReadType(global::Newtonsoft.Json.JsonReader reader)
            {
                var jsonToken = reader.TokenType;
                if (jsonToken != global::Newtonsoft.Json.JsonToken.Integer)
                {
                    throw new Internals.Json.Newtonsoft.JsonDeserializationException(ErrorMessageUnexpectedTokenInteger + jsonToken, reader);
                }

                var value = reader.GetInt32();
                return (ValueType)value;
            }

            protected override Value ReadValue(global::Newtonsoft.Json.JsonReader reader, global::Newtonsoft.Json.JsonSerializer? serializer, ValueType? type)
            {
                // A pair whose type stays null, the base's starting value, is rejected before
                // CreateValue is called.
                ArgumentNullExceptionExtensions.ThrowIfNull(type, PropertyNameType);
                // _converter is the elevated instance, which has no pair reader, so the inner
                // value is not read as yet another pair.
                return _converter.CreateValue(reader, serializer, type!.Value);
            }
        }
    }
}
