using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using Newtonsoft.Json;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
    /// <summary>
    /// The command JSON converter implementation.
    /// </summary>
    internal sealed class DirectCommandJsonConverter : SlowDirectJsonConverter<Command, DirectCommandJsonConverter>
    {
        /// <summary>
        /// Gets a slow instance implementing a json converter for a command.
        /// </summary>
        public static Slow<DirectCommandJsonConverter> SlowAdvancedConverter { get; }
            = new Slow<DirectCommandJsonConverter>(CreateAdvancedConverter);

        /// <summary>
        /// Gets an instance implementing a json converter for a command.
        /// </summary>
        public static DirectCommandJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

        /// <summary>
        /// The name property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameName = "name";

        /// <summary>
        /// The mapping property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameMapping = "mapping";

        /// <summary>
        /// The domain property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        /// <summary>
        /// The options property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameOptions = "options";

        /// <summary>
        /// The result property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameResult = "result";

        /// <summary>
        /// The extension result property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameExtensionResult = "extensionResult";

        /// <summary>
        /// The result string property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameResultString = "resultString";

        /// <summary>
        /// The read value property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameReadValue = "readValue";

        /// <summary>
        /// The write value property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameWriteValue = "writeValue";

        /// <summary>
        /// The symbol options property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSymbolOptions = "symbolOptions";

        /// <summary>
        /// The paging property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNamePaging = "paging";

        /// <summary>
        /// The customer data property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameCustomerData = "customerData";

        /// <summary>
        /// The path property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNamePath = "path";

        /// <summary>
        /// The symbol name property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSymbolName = "symbolName";

        /// <summary>
        /// The flags property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameFlags = "flags";

        /// <summary>
        /// The hash property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameHash = "hash";

        /// <summary>
        /// The slow raw value converter implementation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Value>> _slowRawValueConverter;

        /// <summary>
        /// The slow value converter implementation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;

        /// <summary>
        /// The extension data property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameExtensionData = "extensionData";

        /// <summary>
        /// The processed start property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameProcessedStart = "processedStart";

        /// <summary>
        /// The processed end property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameProcessedEnd = "processedEnd";

        /// <summary>
        /// The value converter given here is used for every value property; the raw converter is
        /// worked out from it.
        /// </summary>
        private DirectCommandJsonConverter(ISlow<DirectJsonConverter<Value>> slowValueConverter)
            : base(JsonType.Object)
        {
            _slowValueConverter = slowValueConverter ?? throw new ArgumentNullException(nameof(slowValueConverter));
            // Only the advanced value converter is swapped out for raw values: raw read values
            // then use the plain converter. Any other converter serves both roles.
            _slowRawValueConverter = _slowValueConverter != DirectValueJsonConverter.SlowAdvancedConverter
                ? _slowValueConverter
                : DirectValueJsonConverter.SlowConverter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectCommandJsonConverter"/> type.
        /// </summary>
        public DirectCommandJsonConverter()
            : this(DirectValueJsonConverter.SlowConverter)
        {
        }

        /// <summary>
        /// Gets the value converter implementation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Value> ValueConverter => _slowValueConverter.Value;

        /// <summary>
        /// Gets the raw value converter implementation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Value> RawValueConverter => _slowRawValueConverter.Value;

        /// <summary>
        /// Gets a hash set containing all property names for json serialization and deserialization.
        /// </summary>
        protected override HashSet<string> PropertyNames => new HashSet<string>()
        {
            PropertyNameName,
            PropertyNameMapping,
            PropertyNameDomain,
            PropertyNameOptions,
            PropertyNameResult,
            PropertyNameExtensionResult,
            PropertyNameResultString,
            PropertyNameCustomerData,
            PropertyNamePath,
            PropertyNameSymbolName,
            PropertyNameFlags
        };

        /// <summary>
        /// Gets an existing value if a entity value type is passed to serialization or deserialization.
        /// </summary>
        protected override Command ExistingValue => new Command();

        /// <summary>
        /// Creates an advanced instance of the converter.
        /// </summary>
        /// <returns>An advanced instance of the converter.</returns>
        private static DirectCommandJsonConverter CreateAdvancedConverter()
        {
            // The advanced command converter is built around the advanced value converter, which
            // also triggers the raw fallback in the constructor.
            return new DirectCommandJsonConverter(DirectValueJsonConverter.SlowAdvancedConverter);
        }

        /// <summary>
        /// Serializes a value.
        /// </summary>
        /// <param name="writer">The json writer instance.</param>
        /// <param name="value">The value to serialize.</param>
        /// <param name="serializer">The JSON serializer instance.</param>
        protected override void Serialize(JsonWriter writer, Command value, JsonSerializer serializer)
        {
            writer.ThrowIfNull(nameof(writer));
            value.ThrowIfNull(nameof(value));

            // Scalar properties are written first, then the optional values, then processing
            // times, and the mapper data last.
            writer.Write(PropertyNameName, value.Name);
            writer.Write(PropertyNameMapping, value.Mapping);
            writer.Write(PropertyNameDomain, value.Domain);
            // Options and result are written as integers, matching the integer casts in
            // DeserializeNumber.
            writer.Write(PropertyNameOptions, Convert.ToInt32(value.Options, CultureInfo.InvariantCulture));
            writer.Write(PropertyNameResult, Convert.ToInt32(value.Result, CultureInfo.InvariantCulture));
            writer.Write(PropertyNameExtensionResult, value.ExtensionResult);
            writer.Write(PropertyNameResultString, value.ResultString);

            // The cast assumes the command's mapper implements ICommandMapper; any other mapper
            // makes serialization throw.
            var mapper = (ICommandMapper)value.Mapper;
            var flags = mapper.Flags;

            // Each value property is written only when it is present, so a missing value produces
            // no key at all.
            if (value.ReadValue is Value readValue)
            {
                writer.WritePropertyName(PropertyNameReadValue);
                // Only the read value honours the Raw flag. Write value, symbol options, paging
                // and extension data always use the main value converter.
                var converter = flags.HasFlag(InternalCommandOption.Raw) ? RawValueConverter : ValueConverter;
                converter.WriteJsonGeneric(writer, readValue, serializer);
            }

            if (value.WriteValue is Value writeValue)
            {
                writer.WritePropertyName(PropertyNameWriteValue);
                ValueConverter.WriteJsonGeneric(writer, writeValue, serializer);
            }

            if (value.SymbolOptions is Value symbolOptions)
            {
                writer.WritePropertyName(PropertyNameSymbolOptions);
                ValueConverter.WriteJsonGeneric(writer, symbolOptions, serializer);
            }

            if (value.Paging is Value paging)
            {
                writer.WritePropertyName(PropertyNamePaging);
                ValueConverter.WriteJsonGeneric(writer, paging, serializer);
            }

            writer.Write(PropertyNameCustomerData, value.CustomerData);

            if (value.ExtensionData is Value extensionData)
            {
                writer.WritePropertyName(PropertyNameExtensionData);
                ValueConverter.WriteJsonGeneric(writer, extensionData, serializer);
            }

            // The processing timestamps are written as dates. When read back they arrive as
            // strings and are handled in DeserializeString.
            writer.Write(PropertyNameProcessedStart, value.ProcessedStart);
            writer.Write(PropertyNameProcessedEnd, value.ProcessedEnd);

            writer.Write(PropertyNamePath, value.Path);
            writer.Write(PropertyNameSymbolName, mapper.SymbolName);
            // Flags are written as an integer, matching the cast in DeserializeNumber.
            writer.Write(PropertyNameFlags, Convert.ToInt32(flags, CultureInfo.InvariantCulture));
            writer.Write(PropertyNameHash, mapper.Hash);
        }

        /// <summary>
        /// Deserializes an object value.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="reader">The json reader instance providing read access.</param>
        /// <param name="serializer">The JSON serializer instance.</param>
        /// <param name="validator">A validator for validating attributes or throwing appropriate exceptions.</param>
        /// <returns><c>true</c> if the property was deserialized to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeObject(ref Command existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            existingValue.ThrowIfNull(nameof(existingValue));
            switch (propertyName)
            {
                case PropertyNameReadValue:
                    // The read value is always read with the main value converter, whatever the
                    // Raw flag was when it was written.
                    existingValue.ReadValue = ValueConverter.ReadJsonGeneric(reader, serializer);
                    break;
                case PropertyNameWriteValue:
                    existingValue.WriteValue = ValueConverter.ReadJsonGeneric(reader, serializer);
                    break;
                case PropertyNameSymbolOptions:
                    // Symbol options are set through the mapper rather than a property on the
                    // command.
                    existingValue.Mapper.SetSymbolOptions(ValueConverter.ReadJsonGeneric(reader, serializer));
                    break;
                case PropertyNamePaging:
                    existingValue.Paging = ValueConverter.ReadJsonGeneric(reader, serializer);
                    break;
                case PropertyNameExtensionData:
                    existingValue.ExtensionData = ValueConverter.ReadJsonGeneric(reader, serializer);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deserializes a number.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="value">The convertible value to be converted to a defined target type.</param>
        /// <param name="validator">A validator for validating attributes or throwing appropriate exceptions.</param>
        /// <returns><c>true</c> if the property was desrialied to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeNumber(ref Command existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            existingValue.ThrowIfNull(nameof(existingValue));
            switch (propertyName)
            {
                case PropertyNameOptions:
                    existingValue.Options = (CommandOption)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameResult:
                    // Result is cast to ErrorValue without a range check, so an unknown code is
                    // stored unchanged.
                    existingValue.Mapper.SetResult((ErrorValue)Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;
                case PropertyNameExtensionResult:
                    // Extension result and hash are read as unsigned, so a negative number makes
                    // the conversion throw.
                    existingValue.ExtensionResult = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameFlags:
                    existingValue.Mapper.Flags = (InternalCommandOption)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameHash:
                    existingValue.Mapper.Hash = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deserializes a string value.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="value">The string value to be processed.</param>
        /// <returns><c>true</c> if the property was deserialized to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeString(ref Command existingValue, string propertyName, string value)
        {
            existingValue.ThrowIfNull(nameof(existingValue));
            switch (propertyName)
            {
                case PropertyNameName:
                    existingValue.Name = value;
                    break;
                case PropertyNameMapping:
                    existingValue.Mapper.SetMapping(value);
                    break;
                case PropertyNameDomain:
                    existingValue.Mapper.SetDomain(value);
                    break;
                case PropertyNameResultString:
                    existingValue.ResultString = value;
                    break;
                case PropertyNameCustomerData:
                    existingValue.CustomerData = value;
                    break;
                case PropertyNamePath:
                    existingValue.Mapper.SetPath(value);
                    break;
                case PropertyNameSymbolName:
                    existingValue.Mapper.SymbolName = value;
                    break;
                default:
                    // Any string not matched above is tried as a date and time. It counts as
                    // handled only if it parses and names one of the processing timestamps.
                    return TryParseDateTime(value, out var dateTime) && DeserializeDateTime(ref existingValue, propertyName, dateTime);
            }
            return true;
        }

        /// <summary>
        /// Deserializes a date time value.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="value">The date time value to be processed.</param>
        /// <returns><c>true</c> if the property was deserialized to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeDateTime(ref Command existingValue, string propertyName, DateTime value)
        {
            existingValue.ThrowIfNull(nameof(existingValue));
            switch (propertyName)
            {
                case PropertyNameProcessedStart:
                    // The timestamps are set through setter methods rather than assigned directly.
                    existingValue.SetProcessedStart(value);
                    break;
                case PropertyNameProcessedEnd:
                    existingValue.SetProcessedEnd(value);
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
