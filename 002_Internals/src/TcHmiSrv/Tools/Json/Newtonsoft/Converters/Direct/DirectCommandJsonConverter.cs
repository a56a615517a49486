/*
 * Converts Command objects to and from JSON objects. Some members live on the Command itself and
 * others on its Mapper. Serialize writes the scalar fields first, then the four nested Value
 * fields (readValue, writeValue, symbolOptions, paging) only when they are non-null, and finally
 * the mapper's symbol name, flags and hash. The nested values go through a Value converter. For
 * readValue a "raw" converter is used instead when the mapper flags include IgnoreSymbolType.
 * Reading is routed by token kind: objects fill the value fields, numbers fill the enum and
 * unsigned fields, strings fill the text fields. Several keys are stored straight into Mapper
 * members.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TcHmiSrv.Tools.Internals.Json;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Converters;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Extensions;
using TcHmiSrv.Tools.Internals.Synchronization;

namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct
{
    [RequiredBaseType( typeof( Command ) )]
    internal class DirectCommandJsonConverter : SlowDirectJsonConverter<Command, DirectCommandJsonConverter>
    {
        #region Fields
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameName = "name";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameMapping = "mapping";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameDomain = "domain";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameOptions = "options";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameResult = "result";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameExtensionResult = "extensionResult";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameResultString = "resultString";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameReadValue = "readValue";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameWriteValue = "writeValue";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameSymbolOptions = "symbolOptions";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNamePaging = "paging";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameCustomerData = "customerData";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNamePath = "path";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameSymbolName = "symbolName";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameFlags = "flags";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameHash = "hash";

        /// <summary>
        /// Converter used for readValue when IgnoreSymbolType is set; it is chosen in the
        /// constructor.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly ISlow<DirectJsonConverter<Value>> _slowRawValueConverter;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;
        #endregion

        #region Constructors
        private DirectCommandJsonConverter( ISlow<DirectJsonConverter<Value>> slowValueConverter )
            : base( JsonType.Object )
        {
            _slowValueConverter = slowValueConverter ?? throw new ArgumentNullException( nameof( slowValueConverter ) );
            // Reference comparison: only the exact advanced wrapper is swapped for the plain one.
            // For example, the advanced instance gets raw =
            // DirectValueJsonConverter.SlowConverter, while the default instance gets the same
            // wrapper in both fields.
            _slowRawValueConverter = _slowValueConverter != DirectValueJsonConverter.SlowAdvancedConverter
                ? _slowValueConverter
                : DirectValueJsonConverter.SlowConverter;
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public DirectCommandJsonConverter()
            : this( DirectValueJsonConverter.SlowConverter )
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each access reads the wrapper's Value again, so the converter is fetched at use time and
        /// not at construction.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DirectJsonConverter<Value> ValueConverter => _slowValueConverter.Value;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DirectJsonConverter<Value> RawValueConverter => _slowRawValueConverter.Value;

        /// <summary>
        /// Not sealed, unlike the other overrides here, so subclasses may change it. It leaves out
        /// readValue, writeValue, symbolOptions, paging and hash.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected override HashSet<string> PropertyNames => new()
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

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override Command ExistingValue => new();

        /// <summary>
        /// Passes the factory to Slow, while AdvancedConverter calls it eagerly during static
        /// initialization, so the two are distinct converter objects.
        /// </summary>
        [field: DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public static Slow<DirectCommandJsonConverter> SlowAdvancedConverter { get; } = new Slow<DirectCommandJsonConverter>( CreateAdvancedConverter );

        [field: DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public static DirectCommandJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();
        #endregion

        #region Methods
        /// <summary>
        /// Builds the command converter on the advanced value converter, so the constructor selects
        /// the plain converter for raw readValue output.
        /// </summary>
        private static DirectCommandJsonConverter CreateAdvancedConverter() => new( DirectValueJsonConverter.SlowAdvancedConverter );

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        [SuppressMessage( "Style", "IDE0059:Unnötiger Zuweisung eines Werts", Justification = "Generated code." )]
        protected sealed override void Serialize( JsonWriter writer, Command value, JsonSerializer serializer )
        {
            if( writer == null ) { throw new ArgumentNullException( nameof( writer ) ); }
            if( value == null ) { throw new ArgumentNullException( nameof( value ) ); }

            // Serialize writes these seven scalars unconditionally, in this order, before any
            // nested value.
            writer.Write( PropertyNameName, value.Name );
            writer.Write( PropertyNameMapping, value.Mapping );
            writer.Write( PropertyNameDomain, value.Domain );
            // Options and Result are written as their underlying integers through Convert.ToInt32
            // and not as member names.
            writer.Write( PropertyNameOptions, Convert.ToInt32( value.Options, CultureInfo.InvariantCulture ) );
            writer.Write( PropertyNameResult, Convert.ToInt32( value.Result, CultureInfo.InvariantCulture ) );
            writer.Write( PropertyNameExtensionResult, value.ExtensionResult );
            writer.Write( PropertyNameResultString, value.ResultString );

            // The mapper and its flags are read once. The flags both pick the readValue converter
            // and are emitted as the flags property further down.
            var mapper = value.Mapper;
            var flags = mapper.Flags;

            // A null ReadValue leaves the key out entirely, not written as null; the same holds
            // for the three nested values below.
            if( value.ReadValue != null )
            {
                writer.WritePropertyName( PropertyNameReadValue );
                // With IgnoreSymbolType set, readValue uses the raw converter. writeValue,
                // symbolOptions and paging always use ValueConverter.
                var converter = flags.HasFlag( InternalCommandOption.IgnoreSymbolType ) ? RawValueConverter : ValueConverter;
                converter.WriteJsonGeneric( writer, value.ReadValue, serializer );
            }

            if( value.WriteValue != null )
            {
                writer.WritePropertyName( PropertyNameWriteValue );
                ValueConverter.WriteJsonGeneric( writer, value.WriteValue, serializer );
            }

            if( value.SymbolOptions != null )
            {
                writer.WritePropertyName( PropertyNameSymbolOptions );
                ValueConverter.WriteJsonGeneric( writer, value.SymbolOptions, serializer );
            }

            if( value.Paging != null )
            {
                writer.WritePropertyName( PropertyNamePaging );
                ValueConverter.WriteJsonGeneric( writer, value.Paging, serializer );
            }

            writer.Write( PropertyNameCustomerData, value.CustomerData );
            writer.Write( PropertyNamePath, value.Path );
            writer.Write( PropertyNameSymbolName, mapper.SymbolName );
            // Flags go out as an int, and DeserializeNumber casts that int back into
            // InternalCommandOption.
            writer.Write( PropertyNameFlags, Convert.ToInt32( flags, CultureInfo.InvariantCulture ) );
            // Hash is written on every call, although hash is not in PropertyNames.
            writer.Write( PropertyNameHash, mapper.Hash );
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override bool DeserializeObject( ref Command existingValue, string propertyName, JsonReader reader, JsonSerializer serializer,
            ref IDirectJsonValidator validator )
        {
            // Only the four nested Value keys are read from objects; any other object property
            // returns false.
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            switch( propertyName )
            {
            case PropertyNameReadValue:
                existingValue.ReadValue = ValueConverter.ReadJsonGeneric( reader, serializer );
                break;

            case PropertyNameWriteValue:
                existingValue.WriteValue = ValueConverter.ReadJsonGeneric( reader, serializer );
                break;

            case PropertyNameSymbolOptions:
                // symbolOptions is stored on the mapper's symbol_options member, not through a
                // Command property.
                existingValue.Mapper.symbol_options = ValueConverter.ReadJsonGeneric( reader, serializer );
                break;

            case PropertyNamePaging:
                // The decoded value is swapped into the existing Paging instance and does not
                // replace it. This happens only when the Command already has a Paging object.
                var paging = existingValue.Paging;
                if( paging != null ) { paging.swap( ValueConverter.ReadJsonGeneric( reader, serializer ) ); }
                break;

            default:
                return false;
            }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeNumber( ref Command existingValue, string propertyName, IConvertible value,
            ref IDirectJsonValidator validator )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            switch( propertyName )
            {
            case PropertyNameOptions:
                // The cast does not check defined members, so any int is stored as a
                // CommandOption.
                existingValue.Options = (CommandOption)Convert.ToInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameResult:
                // The result number is stored on Mapper.result as an ErrorValue.
                existingValue.Mapper.result = (ErrorValue)Convert.ToInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameExtensionResult:
                // Convert.ToUInt32 throws OverflowException for negatives or values above
                // uint.MaxValue.
                existingValue.ExtensionResult = Convert.ToUInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameFlags:
                // The flags stored here decide which converter a later Serialize uses for
                // readValue.
                existingValue.Mapper.Flags = (InternalCommandOption)Convert.ToInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameHash:
                existingValue.Mapper.Hash = Convert.ToUInt32( value, CultureInfo.InvariantCulture );
                break;

            default:
                return false;
            }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Naming", "CA1725:Parameternamen müssen mit der Basismethodendeklaration übereinstimmen", Justification = "Generated code." )]
        protected sealed override bool DeserializeString( ref Command existingValue, string propertyName, string value )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            // name, resultString and customerData go to Command properties. mapping, domain, path
            // and symbolName are written into the Mapper.
            switch( propertyName )
            {
            case PropertyNameName:
                existingValue.Name = value;
                break;

            case PropertyNameMapping:
                existingValue.Mapper.mapping = value;
                break;

            case PropertyNameDomain:
                existingValue.Mapper.domain = value;
                break;

            case PropertyNameResultString:
                existingValue.ResultString = value;
                break;

            case PropertyNameCustomerData:
                existingValue.CustomerData = value;
                break;

            case PropertyNamePath:
                existingValue.Mapper.path = value;
                break;

            case PropertyNameSymbolName:
                existingValue.Mapper.SymbolName = value;
                break;

            default:
                return false;
            }
            return true;
        }
        #endregion
    }
}
