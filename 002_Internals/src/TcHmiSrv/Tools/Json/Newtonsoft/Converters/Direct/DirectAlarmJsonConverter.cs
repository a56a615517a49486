/*
 * Converts Alarm objects to and from JSON objects. The localizable base class handles the shared
 * properties and calls SetDomain and SetSeverity to store them. Serialize lets the base write
 * first and then appends id, timeRaised, timeCleared, timeConfirmed, alarmState and
 * confirmationState. Reading is routed by token kind: numbers, strings (first offered to the base,
 * then tried as date-times) and nulls. The Unix epoch marks an unset cleared or confirmed time in
 * both directions, so a null written out is read back as the epoch. A default instance and an
 * advanced instance exist, and they differ in the value converter and in whether alarmState is
 * emitted.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using TcHmiSrv.Tools.Internals;
using TcHmiSrv.Tools.Internals.Json;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Converters;
using TcHmiSrv.Tools.Internals.Json.Newtonsoft.Extensions;
using TcHmiSrv.Tools.Internals.Synchronization;

namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct
{
    [RequiredBaseType( typeof( Alarm ) )]
    internal class DirectAlarmJsonConverter : DirectLocalizableJsonConverter<Alarm, DirectAlarmJsonConverter>
    {
        #region Fields
        /// <summary>
        /// JSON keys shared by Serialize and the Deserialize* switches, so renaming one changes the
        /// wire format in both directions.
        /// </summary>
        private const string PropertyNameId = "id";
        private const string PropertyNameTimeRaised = "timeRaised";
        private const string PropertyNameTimeCleared = "timeCleared";
        private const string PropertyNameTimeConfirmed = "timeConfirmed";
        /// <summary>
        /// Only Serialize uses this key; no read branch and no PropertyNames entry refers to it.
        /// </summary>
        private const string PropertyNameAlarmState = "alarmState";
        private const string PropertyNameConfirmationState = "confirmationState";

        /// <summary>
        /// Set once by the constructor. When true, Serialize leaves out the alarmState property.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly bool _advancedConversionsEnabled;
        #endregion

        #region Constructors
        /// <summary>
        /// The value-converter wrapper goes to the localizable base unchanged; this class only
        /// records the advanced flag.
        /// </summary>
        private DirectAlarmJsonConverter( ISlow<DirectJsonConverter<Value>> slowValueConverter, bool enableAdvancedConversions )
            : base( slowValueConverter )
        {
            _advancedConversionsEnabled = enableAdvancedConversions;
        }

        /// <summary>
        /// Builds the default configuration: the plain value converter with alarmState written. It
        /// is hidden from IntelliSense but stays public.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public DirectAlarmJsonConverter()
            : this( DirectValueJsonConverter.SlowConverter, enableAdvancedConversions: false )
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// A new set is built on every read: the base names plus five alarm keys. alarmState is not
        /// among them.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Usage", "CA2214:Virtuelle Methoden nicht in einem Konstruktor aufrufen", Justification = "Generated code." )]
        protected sealed override HashSet<string> PropertyNames => new( base.PropertyNames
            .Concat( new[]
            {
                PropertyNameId,
                PropertyNameTimeRaised,
                PropertyNameTimeCleared,
                PropertyNameTimeConfirmed,
                PropertyNameConfirmationState
            } ) );

        /// <summary>
        /// Returns a fresh Alarm on every read, so two deserializations never fill the same
        /// instance.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Usage", "CA2214:Virtuelle Methoden nicht in einem Konstruktor aufrufen", Justification = "Generated code." )]
        protected sealed override Alarm ExistingValue => new();

        /// <summary>
        /// Hands the factory to Slow instead of building an instance here. AdvancedConverter below
        /// calls the same factory during static initialization, so the two hold separate converter
        /// objects.
        /// </summary>
        [field: DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public static Slow<DirectAlarmJsonConverter> SlowAdvancedConverter { get; } = new Slow<DirectAlarmJsonConverter>( CreateAdvancedConverter );

        [field: DebuggerBrowsable( DebuggerBrowsableState.Never )]
        public static DirectAlarmJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

        /// <summary>
        /// Pairs the advanced value converter with enableAdvancedConversions true, so instances
        /// made here never write alarmState.
        /// </summary>
        private static DirectAlarmJsonConverter CreateAdvancedConverter() => new( DirectValueJsonConverter.SlowAdvancedConverter, enableAdvancedConversions: true );
        #endregion

        #region Methods
        /// <summary>
        /// Hook the base calls to store a domain it has decoded; a null alarm throws before
        /// anything is assigned.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Naming", "CA1725:Parameternamen müssen mit der Basismethodendeklaration übereinstimmen", Justification = "Generated code." )]
        protected sealed override void SetDomain( Alarm localizable, string domain )
        {
            if( localizable == null ) { throw new ArgumentNullException( nameof( localizable ) ); }

            localizable.Domain = domain;
        }

        /// <summary>
        /// Same pattern as SetDomain, but for severity.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Naming", "CA1725:Parameternamen müssen mit der Basismethodendeklaration übereinstimmen", Justification = "Generated code." )]
        protected sealed override void SetSeverity( Alarm localizable, Severity severity )
        {
            if( localizable == null ) { throw new ArgumentNullException( nameof( localizable ) ); }

            localizable.Severity = severity;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        [SuppressMessage( "Style", "IDE0059:Unnötiger Zuweisung eines Werts", Justification = "Generated code." )]
        protected sealed override void Serialize( JsonWriter writer, Alarm value, JsonSerializer serializer )
        {
            if( writer == null ) { throw new ArgumentNullException( nameof( writer ) ); }
            if( value == null ) { throw new ArgumentNullException( nameof( value ) ); }

            // The base runs first so the shared localizable properties come before the
            // alarm-specific ones in the output object.
            base.Serialize( writer, value, serializer );
            writer.Write( PropertyNameId, value.Id );
            writer.Write( PropertyNameTimeRaised, value.TimeRaised );

            // The name is written separately because the value that follows may be a JSON null
            // instead of a date.
            writer.WritePropertyName( PropertyNameTimeCleared );
            var timeCleared = value.TimeCleared;

            // An epoch time means "not cleared" and is emitted as null. For example, TimeCleared
            // equal to 1970-01-01T00:00:00Z produces "timeCleared": null, and DeserializeNull
            // turns that back into the epoch.
            if( timeCleared == UnixTime.UnixEpoch ) { writer.WriteNull(); }
            else { writer.Write( timeCleared ); }

            writer.WritePropertyName( PropertyNameTimeConfirmed );
            var timeConfirmed = value.TimeConfirmed;

            if( timeConfirmed == UnixTime.UnixEpoch ) { writer.WriteNull(); }
            else { writer.Write( timeConfirmed ); }

            // Enums are written through Convert.ToInt32, so the output holds the underlying number
            // and not the member name.
            if( !_advancedConversionsEnabled ) { writer.Write( PropertyNameAlarmState, Convert.ToInt32( value.AlarmState, CultureInfo.InvariantCulture ) ); }
            writer.Write( PropertyNameConfirmationState, Convert.ToInt32( value.ConfirmationState, CultureInfo.InvariantCulture ) );
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeNumber( ref Alarm existingValue, string propertyName, IConvertible value,
            ref IDirectJsonValidator validator )
        {
            // The base gets the first chance; when it accepts the property, no alarm field is
            // touched.
            var rv = base.DeserializeNumber( ref existingValue, propertyName, value, ref validator );
            if( rv ) { return true; }

            switch( propertyName )
            {
            case PropertyNameId:
                // Convert.ToInt32 throws OverflowException outside the int range and rounds
                // fractional input to the nearest even integer, so 2.5 becomes 2.
                existingValue.Id = Convert.ToInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameConfirmationState:
                // The cast does not check defined members, so any int, for example 99, is stored
                // as an AlarmConfirmationState.
                existingValue.ConfirmationState = (AlarmConfirmationState)Convert.ToInt32( value, CultureInfo.InvariantCulture );
                break;

            default:
                // False tells the caller that this number property was not handled here.
                return false;
            }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Usage", "CA1806:Das Ergebnis eines Aufrufs bei nicht ordnungsgemäß deklarierten Methoden ignorieren", Justification = "Generated code." )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeString( ref Alarm existingValue, string propertyName, string value )
        {
            if( base.DeserializeString( ref existingValue, propertyName, value ) ) { return true; }
            // Strings the base rejects are parsed as date-times. The result is true only if
            // parsing succeeds and the name is one of the three time keys; otherwise false.
            if( TryParseDateTime( value, out var dateTime ) && DeserializeDateTime( ref existingValue, propertyName, dateTime ) ) { return true; }
            return false;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override bool DeserializeDateTime( ref Alarm existingValue, string propertyName, DateTime value )
        {
            // The three time keys are the only ones that take a date; any other name returns false
            // and leaves the alarm unchanged.
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            switch( propertyName )
            {
            case PropertyNameTimeRaised:
                existingValue.TimeRaised = value;
                break;

            case PropertyNameTimeCleared:
                existingValue.TimeCleared = value;
                break;

            case PropertyNameTimeConfirmed:
                existingValue.TimeConfirmed = value;
                break;

            default:
                return false;
            }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override bool DeserializeNull( ref Alarm existingValue, string propertyName )
        {
            // A JSON null on a time key resets it to the epoch, which mirrors the null Serialize
            // writes for an epoch. A null on any other key returns false.
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            switch( propertyName )
            {
            case PropertyNameTimeCleared:
                existingValue.TimeCleared = UnixTime.UnixEpoch;
                break;

            case PropertyNameTimeConfirmed:
                existingValue.TimeConfirmed = UnixTime.UnixEpoch;
                break;

            default:
                return false;
            }
            return true;
        }
        #endregion
    }
}
