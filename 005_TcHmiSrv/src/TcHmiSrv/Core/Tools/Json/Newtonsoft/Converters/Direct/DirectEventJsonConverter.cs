/*
 * Converts Event objects to and from JSON objects with the properties timeReceived, session,
 * payload, payloadType, name and domain. The nested session and payload are handed to a session
 * converter and a value converter that are resolved only when first used. Serialize writes the
 * properties in a fixed order. Each Deserialize override claims the properties it understands and
 * returns false for the rest. In the default mode an integer payloadType is written next to any
 * payload; on reading it is checked against the payload's value type with a small validator. The
 * advanced instances skip payloadType completely and use the advanced value converter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Newtonsoft.Json;
using Internals;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
	internal sealed class DirectEventJsonConverter : SlowDirectJsonConverter<Event, DirectEventJsonConverter>
	{
		#region Fields

		private const string PropertyNameTimeReceived = "timeReceived";
		private const string PropertyNameSession = "session";
		private const string PropertyNamePayload = "payload";
		private const string PropertyNamePayloadType = "payloadType";
		private const string PropertyNameName = "name";
		private const string PropertyNameDomain = "domain";

		/// <summary>
		/// When true, payloadType is neither written nor read and no validator is created; only
		/// CreateAdvancedConverter passes true.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool _advancedConversionsEnabled;

		/// <summary>
		/// Held as slow wrappers so each nested converter is fetched through Value on first use
		/// rather than in the constructor.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ISlow<DirectJsonConverter<Session>> _slowSessionConverter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Both wrappers are required, so a null one throws ArgumentNullException at construction
		/// rather than at the first conversion.
		/// </summary>
		private DirectEventJsonConverter(ISlow<DirectJsonConverter<Session>> slowSessionConverter, ISlow<DirectJsonConverter<Value>> slowValueConverter, bool enableAdvancedConversions)
			: base(JsonType.Object)
		{
			_slowSessionConverter = slowSessionConverter ?? throw new ArgumentNullException(nameof(slowSessionConverter));
			_slowValueConverter = slowValueConverter ?? throw new ArgumentNullException(nameof(slowValueConverter));
			_advancedConversionsEnabled = enableAdvancedConversions;
		}

		/// <summary>
		/// Default mode: the standard session and value converters, with payloadType handling
		/// switched on.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "The slow converter instances are requested via static property accessors on derived classes which must be initialized via constructor calls.")]
		public DirectEventJsonConverter()
			: this(DirectSessionJsonConverter.SlowConverter, DirectValueJsonConverter.SlowConverter, false)
		{
		}

		#endregion Constructors

		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DirectJsonConverter<Session> SessionConverter
			=> _slowSessionConverter.Value;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DirectJsonConverter<Value> ValueConverter
			=> _slowValueConverter.Value;

		/// <summary>
		/// In default mode each access returns a new validator with both flags false. Advanced mode
		/// returns null, so the type tests on the validator below fail and the payload bookkeeping
		/// is skipped.
		/// </summary>
		protected override IDirectJsonValidator Validator
			=> _advancedConversionsEnabled ? null : (IDirectJsonValidator)new DirectEventJsonValidator { HasPayload = false, HasPayloadType = false };

		/// <summary>
		/// Only these four names are listed; payload and payloadType are left out, matching their
		/// optional handling in Serialize and the validator.
		/// </summary>
		protected override HashSet<string> PropertyNames
			=> new HashSet<string> { PropertyNameTimeReceived, PropertyNameSession, PropertyNameName, PropertyNameDomain };

		/// <summary>
		/// Returns a fresh Event on each access, which the Deserialize overrides fill through their
		/// ref parameter.
		/// </summary>
		protected override Event ExistingValue
			=> new Event();

		#endregion Properties

		#region Methods – Static

		/// <summary>
		/// Advanced mode: the same session converter, the advanced value converter, and payloadType
		/// handling switched off.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "The slow converter instances are requested via static property accessors on derived classes which must be initialized via constructor calls.")]
		private static DirectEventJsonConverter CreateAdvancedConverter()
			=> new DirectEventJsonConverter(DirectSessionJsonConverter.SlowConverter, DirectValueJsonConverter.SlowAdvancedConverter, true);

		#endregion Methods – /Static

		#region Methods – Implementations/Overrides of DirectJsonConverter<Struct>

		protected override void Serialize(JsonWriter writer, Event value, JsonSerializer serializer)
		{
			writer.ThrowIfNull(nameof(writer));
			value.ThrowIfNull(nameof(value));

			writer.Write(PropertyNameTimeReceived, value.TimeReceived);

			writer.WritePropertyName(PropertyNameSession);
			SessionConverter.WriteJsonGeneric(writer, value.Session, serializer);

			// Payload is optional: when it is null, neither payload nor payloadType is written.
			var payload = value.Payload;
			if (payload != null)
			{
				writer.WritePropertyName(PropertyNamePayload);
				ValueConverter.WriteJsonGeneric(writer, payload, serializer);

				// Only default mode adds payloadType, and it follows payload, so reading this
				// output back meets the payload before DeserializeNumber needs it.
				if (!_advancedConversionsEnabled)
				{
					// Maps the payload's value type to an event type: Message and Alarm map to
					// their own case and every other value type falls back to Payload. For
					// example, an Alarm payload writes EventType.Alarm as an integer.
					var eventType = EventType.Payload;

					switch (payload.Type)
					{
						case ValueType.Message:
							eventType = EventType.Message;
							break;
						case ValueType.Alarm:
							eventType = EventType.Alarm;
							break;
					}

					writer.Write(PropertyNamePayloadType, Convert.ToInt32(eventType, CultureInfo.InvariantCulture));
				}
			}

			writer.Write(PropertyNameName, value.Name);
			writer.Write(PropertyNameDomain, value.Domain);
		}

		protected override bool DeserializeObject(ref Event existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			switch (propertyName)
			{
				case PropertyNameSession:
					existingValue.Session = SessionConverter.ReadJsonGeneric(reader, serializer);
					break;
				case PropertyNamePayload:
					existingValue.Payload = ValueConverter.ReadJsonGeneric(reader, serializer);
					// The validator is a struct, so the pattern match yields an unboxed copy;
					// assigning it back through the ref parameter is what keeps HasPayload set.
					if (validator is DirectEventJsonValidator eventJsonValidator)
					{
						eventJsonValidator.HasPayload = true;
						validator = eventJsonValidator;
					}
					break;
				default:
					return false;
			}

			return true;
		}

		protected override bool DeserializeNumber(ref Event existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
		{
			// In advanced mode no number is claimed, so payloadType is reported as unhandled like
			// any other property.
			if (_advancedConversionsEnabled)
			{
				return false;
			}

			existingValue.ThrowIfNull(nameof(existingValue));

			if (propertyName == PropertyNamePayloadType)
			{
				// The payload must already have been read, so payloadType has to follow payload in
				// the JSON; otherwise the next line throws ArgumentException.
				var eventType = (EventType)Convert.ToInt32(value, CultureInfo.InvariantCulture);

				var payload = existingValue.Payload ?? throw new ArgumentException("The payload of the event cannot be null.", nameof(existingValue));
				var actualValueType = payload.Type;

				// Rejects mismatches in both directions: Message and Alarm need a payload of
				// exactly that value type, and Payload must not carry a Message or Alarm. For
				// example, payloadType Message with an Alarm payload throws.
				if ((eventType == EventType.Message && actualValueType != ValueType.Message)
					|| (eventType == EventType.Alarm && actualValueType != ValueType.Alarm)
					|| (eventType == EventType.Payload && (actualValueType == ValueType.Message || actualValueType == ValueType.Alarm)))
				{
					throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The payload of the event must be of type '{0}' instead of '{1}'.", eventType, actualValueType), nameof(existingValue));
				}

				// Same copy-and-reassign as in DeserializeObject, here recording HasPayloadType.
				if (validator is DirectEventJsonValidator eventJsonValidator)
				{
					eventJsonValidator.HasPayloadType = true;
					validator = eventJsonValidator;
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		protected override bool DeserializeString(ref Event existingValue, string propertyName, string value)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			switch (propertyName)
			{
				case PropertyNameName:
					existingValue.Name = value;
					break;
				case PropertyNameDomain:
					existingValue.Domain = value;
					break;
				default:
					// Any other string that parses as a date is passed on to DeserializeDateTime,
					// which accepts only timeReceived.
					if (TryParseDateTime(value, out var dateTime))
					{
						return DeserializeDateTime(ref existingValue, propertyName, dateTime);
					}
					return false;
			}

			return true;
		}

		protected override bool DeserializeDateTime(ref Event existingValue, string propertyName, DateTime value)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			if (propertyName == PropertyNameTimeReceived)
			{
				existingValue.TimeReceived = value;
				return true;
			}

			return false;
		}

		#endregion Methods – /Implementations/Overrides of DirectJsonConverter<Struct>

		#region Properties – Static

		/// <summary>
		/// Wraps CreateAdvancedConverter in a Slow, so the advanced converter can be handed out
		/// wherever an ISlow is taken, like the nested converters of this class.
		/// </summary>
		public static Slow<DirectEventJsonConverter> SlowAdvancedConverter
			{ get; }
			= new Slow<DirectEventJsonConverter>(CreateAdvancedConverter);

		/// <summary>
		/// Created during static initialization by its own CreateAdvancedConverter call, so it is a
		/// separate instance from the one SlowAdvancedConverter builds.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "Does not affect performance")]
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Does not require explicit static constructor")]
		public static DirectEventJsonConverter AdvancedConverter
			{ get; }
			= CreateAdvancedConverter();

		#endregion Properties – /Static

		#region Types

		/// <summary>
		/// Tracks whether payload and payloadType were seen during one read. Because it is a
		/// struct, every update must be written back through the ref validator parameter.
		/// </summary>
		private struct DirectEventJsonValidator : IDirectJsonValidator
		{
			#region Properties

			public bool HasPayload
			{ get; set; }

			public bool HasPayloadType
			{ get; set; }

			#endregion Properties

			#region Properties – Implementations/Overrides of IDirectJsonValidator

			/// <summary>
			/// Non-null only when exactly one of the two was seen. For example, HasPayload true and
			/// HasPayloadType false gives true XOR false = true, so the message is returned.
			/// </summary>
			string IDirectJsonValidator.Message
				=> HasPayload ^ HasPayloadType ? "Deserializing JSON failed because the payload type of the event could not be validated." : null;

			#endregion Properties – /Implementations/Overrides of IDirectJsonValidator
		}

		#endregion Types
	}
}
