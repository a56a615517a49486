/*
 * Converts a Session to and from a flat JSON object with id, user, locale, socketId and
 * endpointInfo. The three text properties are read and written as strings, while socketId and
 * endpointInfo go through the number path, endpointInfo as the integer value of its enum. There
 * are no nested converters. DirectEventJsonConverter uses this converter for an event's session
 * property.
 */
namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct
{
    #region Imports

    using global::Newtonsoft.Json;
    using Internals.Json;
    using Internals.Json.Newtonsoft.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    #endregion

    internal class DirectSessionJsonConverter : SlowDirectJsonConverter<Session, DirectSessionJsonConverter>
    {
        #region Constants

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String PropertyNameId = "id";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String PropertyNameUser = "user";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String PropertyNameLocale = "locale";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String PropertyNameSocketId = "socketId";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String PropertyNameEndpointInfo = "endpointInfo";

        #endregion

        #region Constructors

        /// <summary>
        /// Declares the JSON object type to the base, and holds no state of its own.
        /// </summary>
        public DirectSessionJsonConverter()
            : base(JsonType.Object)
        {
        }

        #endregion

        #region Properties

        protected sealed override HashSet<String> PropertyNames
        {
            // A new set on each access with all five property names.
            get { return new HashSet<String> { PropertyNameId, PropertyNameUser, PropertyNameLocale, PropertyNameSocketId, PropertyNameEndpointInfo }; }
        }

        protected sealed override Session ExistingValue
        {
            get { return new Session(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always writes all five properties, in the same order as the constants, whatever their
        /// values.
        /// </summary>
        protected sealed override void Serialize(JsonWriter writer, Session value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Property 'id'
            writer.Write(PropertyNameId, value.Id);

            // Property 'user'
            writer.Write(PropertyNameUser, value.User);

            // Property 'locale'
            writer.Write(PropertyNameLocale, value.Locale);

            // Property 'socketId'
            writer.Write(PropertyNameSocketId, value.SocketId);

            // Property 'endpointInfo'
            writer.Write(PropertyNameEndpointInfo, Convert.ToInt32(value.EndpointInfo, CultureInfo.InvariantCulture));
        }

        protected sealed override Boolean DeserializeNumber(ref Session existingValue, String propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameSocketId:
                    // Convert.ToUInt32 throws OverflowException for values outside the UInt32
                    // range. Example: -1 throws, and 4294967295 is accepted.
                    existingValue.SocketId = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                    break;

                case PropertyNameEndpointInfo:
                    // The integer is cast to EndpointInfo without a range check, matching the
                    // Convert.ToInt32 used in Serialize.
                    existingValue.EndpointInfo = (EndpointInfo)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;

                default:
                    return false;
            }

            return true;
        }

        protected sealed override Boolean DeserializeString(ref Session existingValue, String propertyName, String value)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            // Only id, user and locale are strings. Other names return false, including socketId
            // when it arrives as a string.
            switch (propertyName)
            {
                case PropertyNameId:
                    existingValue.Id = value;
                    break;

                case PropertyNameUser:
                    existingValue.User = value;
                    break;

                case PropertyNameLocale:
                    existingValue.Locale = value;
                    break;

                default:
                    return false;
            }

            return true;
        }

        #endregion
    }
}
