/*
 * Converts Context objects to and from a JSON object with a nested session and four scalars. The
 * session is delegated to a Session converter held in a wrapper whose Value is read at each use.
 * Serialize writes all five keys in a fixed order, with requestType as its underlying integer.
 * Reading is routed by token kind: the session object, the numbers requestType, hash and
 * subscriptionId, and the string domain; any other property returns false. Only the default
 * configuration exists here, with no advanced variant.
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
    [RequiredBaseType( typeof( Context ) )]
    internal class DirectContextJsonConverter : SlowDirectJsonConverter<Context, DirectContextJsonConverter>
    {
        #region Fields
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameSession = "session";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameRequestType = "requestType";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameDomain = "domain";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameHash = "hash";
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const string PropertyNameSubscriptionId = "subscriptionId";

        /// <summary>
        /// Holds the session converter wrapper; SessionConverter resolves it on every use.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly ISlow<DirectJsonConverter<Session>> _slowSessionConverter;
        #endregion

        #region Constructors
        private DirectContextJsonConverter( ISlow<DirectJsonConverter<Session>> slowSessionConverter )
            : base( JsonType.Object )
        {
            // Fails at construction so a missing converter surfaces before the first read or
            // write.
            _slowSessionConverter = slowSessionConverter ?? throw new ArgumentNullException( nameof( slowSessionConverter ) );
        }

        /// <summary>
        /// Builds the only configuration, using DirectSessionJsonConverter.SlowConverter for the
        /// nested session.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public DirectContextJsonConverter()
            : this( DirectSessionJsonConverter.SlowConverter )
        {
        }
        #endregion

        #region Properties
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private DirectJsonConverter<Session> SessionConverter => _slowSessionConverter.Value;

        /// <summary>
        /// A new set on every read, with all five keys the converter handles.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override HashSet<string> PropertyNames => new()
        {
            PropertyNameSession,
            PropertyNameRequestType,
            PropertyNameDomain,
            PropertyNameHash,
            PropertyNameSubscriptionId
        };

        /// <summary>
        /// Returns a fresh Context on every read, so the deserialization targets are never shared.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        protected sealed override Context ExistingValue => new();
        #endregion

        #region Methods
        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override void Serialize( JsonWriter writer, Context value, JsonSerializer serializer )
        {
            if( writer == null ) { throw new ArgumentNullException( nameof( writer ) ); }
            if( value == null ) { throw new ArgumentNullException( nameof( value ) ); }

            // The session is always written first and handed to the session converter whatever its
            // value.
            writer.WritePropertyName( PropertyNameSession );
            SessionConverter.WriteJsonGeneric( writer, value.Session, serializer );

            // RequestType goes out as its underlying integer, and DeserializeNumber casts that int
            // back.
            writer.Write( PropertyNameRequestType, Convert.ToInt32( value.RequestType, CultureInfo.InvariantCulture ) );
            writer.Write( PropertyNameDomain, value.Domain );
            writer.Write( PropertyNameHash, value.Hash );
            writer.Write( PropertyNameSubscriptionId, value.SubscriptionId );
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeObject( ref Context existingValue, string propertyName, JsonReader reader, JsonSerializer serializer,
            ref IDirectJsonValidator validator )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            // Only the session key is read from an object; any other object property returns
            // false.
            if( propertyName == PropertyNameSession ) { existingValue.Session = SessionConverter.ReadJsonGeneric( reader, serializer ); }
            else { return false; }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
        protected sealed override bool DeserializeNumber( ref Context existingValue, string propertyName, IConvertible value,
            ref IDirectJsonValidator validator )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            switch( propertyName )
            {
            case PropertyNameRequestType:
                // The cast does not check defined members, so any int is stored as a RequestType.
                existingValue.RequestType = (RequestType)Convert.ToInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameHash:
                // Convert.ToUInt32 throws OverflowException for negatives or values above
                // uint.MaxValue, both here and for subscriptionId.
                existingValue.Hash = Convert.ToUInt32( value, CultureInfo.InvariantCulture );
                break;

            case PropertyNameSubscriptionId:
                existingValue.SubscriptionId = Convert.ToUInt32( value, CultureInfo.InvariantCulture );
                break;

            default:
                return false;
            }
            return true;
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        [SuppressMessage( "Naming", "CA1725:Parameternamen müssen mit der Basismethodendeklaration übereinstimmen", Justification = "Generated code." )]
        protected sealed override bool DeserializeString( ref Context existingValue, string propertyName, string value )
        {
            if( existingValue == null ) { throw new ArgumentNullException( nameof( existingValue ) ); }

            // Only domain is read from a string; other string properties return false.
            if( propertyName == PropertyNameDomain ) { existingValue.Domain = value; }
            else { return false; }
            return true;
        }
        #endregion
    }
}
