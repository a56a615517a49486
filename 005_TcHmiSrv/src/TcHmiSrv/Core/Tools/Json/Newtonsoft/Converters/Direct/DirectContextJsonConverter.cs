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
    /// The context JSON converter implementation.
    /// </summary>
    internal sealed class DirectContextJsonConverter : SlowDirectJsonConverter<Context, DirectContextJsonConverter>
    {
        /// <summary>
        /// The session property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSession = "session";

        /// <summary>
        /// The request type property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameRequestType = "requestType";

        /// <summary>
        /// The domain property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        /// <summary>
        /// The hash property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameHash = "hash";

        /// <summary>
        /// The subscription id property name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSubscriptionId = "subscriptionId";

        /// <summary>
        /// The slow session converter implementation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Session>> _slowSessionConverter;

        /// <summary>
        /// The session converter arrives as a lazy holder, so the session converter is first built
        /// on the first access to SessionConverter.
        /// </summary>
        private DirectContextJsonConverter(ISlow<DirectJsonConverter<Session>> slowSessionConverter)
            : base(JsonType.Object)
        {
            // A null holder is rejected here, at construction, not at the first context that is
            // converted.
            _slowSessionConverter = slowSessionConverter ?? throw new ArgumentNullException(nameof(slowSessionConverter));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectContextJsonConverter"/> type.
        /// </summary>
        public DirectContextJsonConverter()
            : this(DirectSessionJsonConverter.SlowConverter)
        {
        }

        /// <summary>
        /// Gets the session converter implementation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Session> SessionConverter => _slowSessionConverter.Value;

        /// <summary>
        /// Gets a hash set containing all property names for json serialization and deserialization.
        /// </summary>
        protected override HashSet<string> PropertyNames => new HashSet<string>()
        {
            PropertyNameSession,
            PropertyNameRequestType,
            PropertyNameDomain,
            PropertyNameHash,
            PropertyNameSubscriptionId
        };

        /// <summary>
        /// Gets an existing value if a entity value type is passed to serialization or deserialization.
        /// </summary>
        protected override Context ExistingValue => new Context();

        /// <summary>
        /// Serializes a value.
        /// </summary>
        /// <param name="writer">The json writer instance.</param>
        /// <param name="value">The value to serialize.</param>
        /// <param name="serializer">The JSON serializer instance.</param>
        protected override void Serialize(JsonWriter writer, Context value, JsonSerializer serializer)
        {
            writer.ThrowIfNull(nameof(writer));
            value.ThrowIfNull(nameof(value));

            // The session is always written. Unlike the optional command values, it has no
            // presence check, so the session converter must accept whatever value.Session holds.
            writer.WritePropertyName(PropertyNameSession);
            SessionConverter.WriteJsonGeneric(writer, value.Session, serializer);
            // The request type is written as an integer, matching the cast to RequestType when
            // reading.
            writer.Write(PropertyNameRequestType, Convert.ToInt32(value.RequestType, CultureInfo.InvariantCulture));
            writer.Write(PropertyNameDomain, value.Domain);
            writer.Write(PropertyNameHash, value.Hash);
            writer.Write(PropertyNameSubscriptionId, value.SubscriptionId);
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
        protected override bool DeserializeObject(ref Context existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            existingValue.ThrowIfNull(nameof(existingValue));

            // Only the session arrives as a nested object; any other object property is declined
            // with false.
            if (propertyName == PropertyNameSession)
            {
                existingValue.Session = SessionConverter.ReadJsonGeneric(reader, serializer);
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Deserializes a number value.
        /// </summary>
        /// <param name="existingValue">The already instantiated value for additional assignments.</param>
        /// <param name="propertyName">The name of the currently processed property.</param>
        /// <param name="value">The convertible value to be converted to a defined target type.</param>
        /// <param name="validator">A validator for validating attributes or throwing appropriate exceptions.</param>
        /// <returns><c>true</c> if the property was deserialized to the instance, otherwise <c>false</c>.</returns>
        protected override bool DeserializeNumber(ref Context existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            existingValue.ThrowIfNull(nameof(existingValue));
            switch (propertyName)
            {
                case PropertyNameRequestType:
                    // The request type is cast without a range check, so a number with no named
                    // member is kept as it is.
                    existingValue.RequestType = (RequestType)Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameHash:
                    // Hash and subscription id are read as unsigned, so negative input makes the
                    // conversion throw.
                    existingValue.Hash = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                    break;
                case PropertyNameSubscriptionId:
                    existingValue.SubscriptionId = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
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
        protected override bool DeserializeString(ref Context existingValue, string propertyName, string value)
        {
            existingValue.ThrowIfNull(nameof(existingValue));

            if (propertyName == PropertyNameDomain)
            {
                existingValue.Domain = value;
            }
            else return false;

            return true;
        }
    }
}
