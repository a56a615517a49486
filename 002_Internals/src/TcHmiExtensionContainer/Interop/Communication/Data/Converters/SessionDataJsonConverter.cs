/*
 * Converts a SessionData to and from a flat JSON object with three string keys (id, user, locale)
 * and two numeric keys (endpointInfo, socketId). Serialize writes all five keys every time,
 * turning null strings into empty ones. Reading sends numbers and strings to separate overrides,
 * each of which returns false for any key it does not own. Only one instance exists; it is exposed
 * through Converter and reused by ContextDataJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace TcHmiExtensionContainer.Interop.Communication.Data.Converters
{
    internal sealed class SessionDataJsonConverter : ConstrainedDirectJsonConverter<SessionData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameId = "id";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameUser = "user";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameLocale = "locale";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameEndpointInfo = "endpointInfo";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSocketId = "socketId";

        /// <summary>
        /// Private, so Converter is the only instance. The converter holds no fields of its own.
        /// </summary>
        private SessionDataJsonConverter()
            : base(JsonType.Object)
        {
            // Nothing to do.
        }

        public static SessionDataJsonConverter Converter { get; } = new SessionDataJsonConverter();

        protected override HashSet<string> PropertyNames => [PropertyNameId, PropertyNameUser, PropertyNameLocale, PropertyNameEndpointInfo, PropertyNameSocketId];

        protected override void Serialize(JsonWriter writer, SessionData value, JsonSerializer serializer)
        {
            // The three strings are never written as null. A null id, user or locale becomes an
            // empty string and reads back as an empty string.
            writer.Write(PropertyNameId, value._id ?? string.Empty);
            writer.Write(PropertyNameUser, value._user ?? string.Empty);
            writer.Write(PropertyNameLocale, value._locale ?? string.Empty);
            writer.Write(PropertyNameEndpointInfo, value._endpointInfo);
            writer.Write(PropertyNameSocketId, value._socketId);
        }

        /// <summary>
        /// endpointInfo goes through Convert.ToInt32 and socketId through Convert.ToUInt32. A
        /// socketId of -1 therefore throws OverflowException, while -1 is a valid endpointInfo.
        /// </summary>
        protected override bool DeserializeNumber(ref SessionData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            switch (propertyName)
            {
                case PropertyNameEndpointInfo:
                    existingValue._endpointInfo = Convert.ToInt32(value);
                    break;
                case PropertyNameSocketId:
                    existingValue._socketId = Convert.ToUInt32(value);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A string given for endpointInfo or socketId is not accepted here and returns false.
        /// </summary>
        protected override bool DeserializeString(ref SessionData existingValue, string propertyName, string value)
        {
            switch (propertyName)
            {
                case PropertyNameId:
                    existingValue._id = value;
                    break;
                case PropertyNameUser:
                    existingValue._user = value;
                    break;
                case PropertyNameLocale:
                    existingValue._locale = value;
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
