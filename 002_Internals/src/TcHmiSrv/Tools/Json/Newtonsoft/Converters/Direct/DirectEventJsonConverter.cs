/*
 * Converts an Event to and from a JSON object with the properties timeReceived, session, payload,
 * payloadType, name and domain. The session and the payload are handed to separate converters,
 * which are fetched through ISlow wrappers each time they are used. In the default mode, writing
 * adds a numeric payloadType derived from the payload's value type. Reading checks that
 * payloadType against the payload already read, and a small validator struct records whether each
 * of the two was seen. The advanced instance skips payloadType on both write and read, returns no
 * validator, and pairs with the advanced value converter.
 */
namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct
{
    #region Imports

    using global::Newtonsoft.Json;
    using Internals.Json;
    using Internals.Json.Newtonsoft.Converters;
    using Internals.Json.Newtonsoft.Extensions;
    using Internals.Synchronization;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    #endregion

    internal class DirectEventJsonConverter : SlowDirectJsonConverter<Event, DirectEventJsonConverter>
    {
        #region Constants

        private const String PropertyNameTimeReceived = "timeReceived";
        private const String PropertyNameSession = "session";
        private const String PropertyNamePayload = "payload";
        private const String PropertyNamePayloadType = "payloadType";
        private const String PropertyNameName = "name";
        private const String PropertyNameDomain = "domain";

        #endregion

        #region Fields

        /// <summary>
        /// True only for instances built by CreateAdvancedConverter. It switches off payloadType
        /// writing, payloadType checking and the validator.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Boolean _advancedConversionsEnabled;

        /// <summary>
        /// Read through its Value property by SessionConverter on every use, not captured once in
        /// the constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Session>> _slowSessionConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;

        #endregion

        #region Constructors

        /// <summary>
        /// Both converter wrappers are required, and a null one throws ArgumentNullException. The
        /// public constructor passes false for the flag and CreateAdvancedConverter passes true.
        /// </summary>
        private DirectEventJsonConverter(ISlow<DirectJsonConverter<Session>> slowSessionConverter, ISlow<DirectJsonConverter<Value>> slowValueConverter, Boolean enableAdvancedConversions)
            : base(JsonType.Object)
        {
            _slowSessionConverter = slowSessionConverter ?? throw new ArgumentNullException(nameof(slowSessionConverter));
            _slowValueConverter = slowValueConverter ?? throw new ArgumentNullException(nameof(slowValueConverter));

            _advancedConversionsEnabled = enableAdvancedConversions;
        }

        public DirectEventJsonConverter()
            : this(DirectSessionJsonConverter.SlowConverter, DirectValueJsonConverter.SlowConverter, false)
        {
        }

        #endregion

        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Session> SessionConverter
        {
            get { return _slowSessionConverter.Value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DirectJsonConverter<Value> ValueConverter
        {
            get { return _slowValueConverter.Value; }
        }

        /// <summary>
        /// Each access builds a new validator with both flags false. The advanced mode returns
        /// null, so the payload/payloadType pairing is not checked there.
        /// </summary>
        protected sealed override IDirectJsonValidator Validator
        {
            get
            {
                if (_advancedConversionsEnabled)
                {
                    return null;
                }

                return new DirectEventJsonValidator
                {
                    HasPayload = false,
                    HasPayloadType = false,
                };
            }
        }

        protected sealed override HashSet<String> PropertyNames
        {
            get { return new HashSet<String> { PropertyNameTimeReceived, PropertyNameSession, PropertyNameName, PropertyNameDomain }; }
        }

        /// <summary>
        /// A new Event on each access, which the Deserialize overrides below fill property by
        /// property.
        /// </summary>
        protected sealed override Event ExistingValue
        {
            get { return new Event(); }
        }

        #endregion

        #region Static members

        public static Slow<DirectEventJsonConverter> SlowAdvancedConverter { get; } = new Slow<DirectEventJsonConverter>(CreateAdvancedConverter);

        /// <summary>
        /// Built eagerly during static initialization, so it is a different instance from the one
        /// SlowAdvancedConverter's factory produces.
        /// </summary>
        public static DirectEventJsonConverter AdvancedConverter { get; } = CreateAdvancedConverter();

        private static DirectEventJsonConverter CreateAdvancedConverter()
        {
            // Only the value converter and the flag differ from the default instance. Sessions use
            // the same converter in both modes.
            return new DirectEventJsonConverter(DirectSessionJsonConverter.SlowConverter, DirectValueJsonConverter.SlowAdvancedConverter, true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes in a fixed order: timeReceived, session, payload, payloadType, name, domain. A
        /// null writer or a null value throws before anything is written.
        /// </summary>
        protected sealed override void Serialize(JsonWriter writer, Event value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Property 'timeReceived'
            writer.Write(PropertyNameTimeReceived, (DateTime)value.TimeReceived);

            // Property 'session'
            writer.WritePropertyName(PropertyNameSession);
            SessionConverter.WriteJsonGeneric(writer, value.Session, serializer);

            // Property 'payload'
            var payload = value.Payload;

            // With a null payload, neither payload nor payloadType is written, so a reader of this
            // output sees both validator flags stay false.
            if (payload != null)
            {
                writer.WritePropertyName(PropertyNamePayload);
                ValueConverter.WriteJsonGeneric(writer, payload, serializer);

                // Property 'payloadType'
                if (!_advancedConversionsEnabled)
                {
                    // Example: an Alarm payload writes EventType.Alarm as an integer, and an Event
                    // payload writes EventType.Event. A payload of any other value type, such as
                    // Map, falls through the switch and writes EventType.None.
                    var eventType = EventType.None;

                    switch (payload.Type)
                    {
                        case ValueType.Event:
                            eventType = EventType.Event;
                            break;

                        case ValueType.Alarm:
                            eventType = EventType.Alarm;
                            break;
                    }

                    writer.Write(PropertyNamePayloadType, Convert.ToInt32(eventType, CultureInfo.InvariantCulture));
                }
            }

            // Property 'name'
            writer.Write(PropertyNameName, value.Name);

            // Property 'domain'
            writer.Write(PropertyNameDomain, value.Domain);
        }

        /// <summary>
        /// Handles only the two nested-object properties. Any other name returns false without
        /// touching the event.
        /// </summary>
        protected sealed override Boolean DeserializeObject(ref Event existingValue, String propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameSession:
                    existingValue.Session = SessionConverter.ReadJsonGeneric(reader, serializer);
                    break;

                case PropertyNamePayload:
                    existingValue.Payload = ValueConverter.ReadJsonGeneric(reader, serializer);

                    // The validator is a struct, so the pattern match yields a copy. The updated
                    // copy must be assigned back to the ref parameter, or the HasPayload flag is
                    // lost.
                    if (validator is DirectEventJsonValidator directValidator)
                    {
                        directValidator.HasPayload = true;
                        validator = directValidator;
                    }

                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// In advanced mode this returns false at once, so a payloadType number is never consumed.
        /// </summary>
        protected sealed override Boolean DeserializeNumber(ref Event existingValue, String propertyName, IConvertible value, ref IDirectJsonValidator validator)
        {
            if (_advancedConversionsEnabled)
            {
                return false;
            }

            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNamePayloadType:
                {
                    // payloadType is used only to validate the payload. Nothing on the event is
                    // changed by it.
                    var eventType = (EventType)Convert.ToInt32(value, CultureInfo.InvariantCulture);

                    var existingPayload = existingValue.Payload;

                    // The payload has to be read already, so payload must come before payloadType
                    // in the JSON; otherwise this throws.
                    if (existingPayload == null)
                    {
                        throw new ArgumentException(@"The payload of the event cannot be null.", nameof(existingValue));
                    }

                    var existingPayloadType = existingPayload.Type;

                    // Example: payloadType Alarm with an Event payload throws. None with an Alarm
                    // or Event payload throws. None with a Map payload passes.
                    if (((eventType == EventType.Event) && (existingPayloadType != ValueType.Event)) ||
                        ((eventType == EventType.Alarm) && (existingPayloadType != ValueType.Alarm)) ||
                        ((eventType == EventType.None) && ((existingPayloadType == ValueType.Event) || (existingPayloadType == ValueType.Alarm))))
                    {
                        throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, @"The payload of the event must be of type '{0}' instead of '{1}'.", eventType, existingPayloadType), nameof(existingValue));
                    }

                    // Same copy-back as in DeserializeObject, so the ref validator keeps
                    // HasPayloadType set to true.
                    if (validator is DirectEventJsonValidator directValidator)
                    {
                        directValidator.HasPayloadType = true;
                        validator = directValidator;
                    }

                    break;
                }

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The name is not checked against timeReceived here. Any other string property is tried as
        /// a date, and DeserializeDateTime then accepts it only for timeReceived, so a parsable
        /// date under an unknown name still returns false.
        /// </summary>
        protected sealed override Boolean DeserializeString(ref Event existingValue, String propertyName, String value)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameName:
                    existingValue.Name = value;
                    break;

                case PropertyNameDomain:
                    existingValue.Domain = value;
                    break;

                default:
                {
                    return TryParseDateTime(value, out var time) && DeserializeDateTime(ref existingValue, propertyName, time);
                }
            }

            return true;
        }

        protected sealed override Boolean DeserializeDateTime(ref Event existingValue, String propertyName, DateTime value)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException(nameof(existingValue));
            }

            switch (propertyName)
            {
                case PropertyNameTimeReceived:
                    // The DateTime is converted with the explicit Timestamp cast, the reverse of
                    // the cast Serialize uses.
                    existingValue.TimeReceived = (Timestamp)value;
                    break;

                default:
                    return false;
            }

            return true;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Tracks, for a single read, whether payload and payloadType appeared. It is a value type,
        /// so updates only persist through the copy-back done by the Deserialize overrides.
        /// </summary>
        private struct DirectEventJsonValidator : IDirectJsonValidator
        {
            #region Properties

            public Boolean HasPayload
            {
                get;
                set;
            }

            public Boolean HasPayloadType
            {
                get;
                set;
            }

            #endregion

            #region Explicit interface implementations

            String IDirectJsonValidator.Message
            {
                get
                {
                    // The XOR fails when exactly one was seen. Example: a payload without a
                    // payloadType yields the message, while both present or both absent yields
                    // null.
                    if (HasPayload ^ HasPayloadType)
                    {
                        return @"Deserializing JSON failed because the payload type of the event could not be validated.";
                    }

                    return null;
                }
            }

            #endregion
        }

        #endregion
    }
}
