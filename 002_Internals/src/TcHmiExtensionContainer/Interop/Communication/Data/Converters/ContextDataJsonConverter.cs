/*
 * Converts a ContextData to and from a JSON object carrying a nested session plus requestType,
 * domain, hash and subscriptionId. Serialize writes all five keys every time: it delegates the
 * session object to the shared SessionDataJsonConverter and writes a null domain as an empty
 * string. Reading routes each key by its token kind. The session object, the three numbers and the
 * domain string each have their own override, and unmatched keys return false. A single instance
 * is exposed through Converter.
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
    internal sealed class ContextDataJsonConverter : ConstrainedDirectJsonConverter<ContextData>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSession = "session";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameRequestType = "requestType";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameHash = "hash";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSubscriptionId = "subscriptionId";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SessionDataJsonConverter _sessionDataConverter;

        /// <summary>
        /// Private, so the only instance is the static Converter, which passes in
        /// SessionDataJsonConverter.Converter. The null check guards that static reference.
        /// </summary>
        private ContextDataJsonConverter(SessionDataJsonConverter sessionDataConverter)
            : base(JsonType.Object)
        {
            _sessionDataConverter = sessionDataConverter ?? throw new ArgumentNullException(nameof(sessionDataConverter));
        }

        /// <summary>
        /// Reading SessionDataJsonConverter.Converter here runs that class's static initializer
        /// first, so the session converter exists before this one is built.
        /// </summary>
        public static ContextDataJsonConverter Converter { get; } = new ContextDataJsonConverter(SessionDataJsonConverter.Converter);

        /// <summary>
        /// Every key this converter reads or writes is named in this set.
        /// </summary>
        protected override HashSet<string> PropertyNames => [PropertyNameSession, PropertyNameRequestType, PropertyNameDomain, PropertyNameHash, PropertyNameSubscriptionId];

        protected override void Serialize(JsonWriter writer, ContextData value, JsonSerializer serializer)
        {
            writer.WritePropertyName(PropertyNameSession);
            _sessionDataConverter.WriteJsonGeneric(writer, value._session, serializer);
            writer.Write(PropertyNameRequestType, value._requestType);
            // A null domain is written as an empty string, and reading it back gives an empty
            // string, not null.
            writer.Write(PropertyNameDomain, value._domain ?? string.Empty);
            writer.Write(PropertyNameHash, value._hash);
            writer.Write(PropertyNameSubscriptionId, value._subscriptionId);
        }

        protected override bool DeserializeObject(ref ContextData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            if (propertyName == PropertyNameSession)
            {
                existingValue._session = _sessionDataConverter.ReadJsonGeneric(reader, serializer);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each number is converted with System.Convert. A value outside the target range throws
        /// OverflowException, so a negative hash or subscriptionId fails rather than wrapping. A
        /// fractional value is rounded to the nearest even integer on ties, so 2.5 becomes 2 and
        /// 3.5 becomes 4.
        /// </summary>
        protected override bool DeserializeNumber(ref ContextData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            switch (propertyName)
            {
                case PropertyNameRequestType:
                    existingValue._requestType = Convert.ToInt32(value);
                    break;
                case PropertyNameHash:
                    existingValue._hash = Convert.ToUInt32(value);
                    break;
                case PropertyNameSubscriptionId:
                    existingValue._subscriptionId = Convert.ToUInt32(value);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only domain is accepted as a string key here. A string given for any other key, such as
        /// hash, returns false.
        /// </summary>
        protected override bool DeserializeString(ref ContextData existingValue, string propertyName, string value)
        {
            if (propertyName == PropertyNameDomain)
            {
                existingValue._domain = value;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
