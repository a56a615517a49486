/*
 * Converts Message objects to and from JSON. It reuses the localizable base for name, domain,
 * parameters and severity and adds a timeRaised date. Serialize writes the base properties first
 * and timeRaised last. String properties the base does not claim are tried as dates and routed to
 * DeserializeDateTime. Default instances use the standard value converter for parameters, while
 * the advanced ones use the advanced value converter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using Internals;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
	internal sealed class DirectMessageJsonConverter : DirectLocalizableJsonConverter<Message, DirectMessageJsonConverter>
	{
		#region Constants

		private const string PropertyNameTimeRaised = "timeRaised";

		#endregion Constants

		#region Constructors

		private DirectMessageJsonConverter(ISlow<DirectJsonConverter<Value>> slowValueConverter)
			: base(slowValueConverter)
		{ }

		/// <summary>
		/// Default mode, using the standard value converter for parameters.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "The slow converter instances are requested via static property accessors on derived classes which must be initialized via constructor calls.")]
		public DirectMessageJsonConverter()
			: this(DirectValueJsonConverter.SlowConverter)
		{ }

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Extends the base set, giving name, domain, severity and timeRaised.
		/// </summary>
		protected override HashSet<string> PropertyNames
			=> new HashSet<string>(base.PropertyNames.Concat(new string[] { PropertyNameTimeRaised }));

		/// <summary>
		/// Returns a new Message on each access, to be filled during reading.
		/// </summary>
		protected override Message ExistingValue
			=> new Message();

		#endregion Properties

		#region Methods – Static

		/// <summary>
		/// Differs from the public constructor only in passing the advanced value converter.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "The slow converter instances are requested via static property accessors on derived classes which must be initialized via constructor calls.")]
		private static DirectMessageJsonConverter CreateAdvancedConverter()
			=> new DirectMessageJsonConverter(DirectValueJsonConverter.SlowAdvancedConverter);

		#endregion Methods – /Static

		#region Methods – Overrides of DirectLocalizableJsonConverter<Message>

		/// <summary>
		/// Message exposes a settable Domain, so the base's abstract setter simply assigns it.
		/// </summary>
		protected override void SetDomain(Message localizable, string domain)
		{
			localizable.ThrowIfNull(nameof(localizable));

			localizable.Domain = domain;
		}

		protected override void SetSeverity(Message localizable, Severity severity)
		{
			localizable.ThrowIfNull(nameof(localizable));

			localizable.Severity = severity;
		}

		#endregion Methods – /Overrides of DirectLocalizableJsonConverter<Message>

		#region Methods – Implementations/Overrides of DirectJsonConverter<Struct>

		protected override void Serialize(JsonWriter writer, Message value, JsonSerializer serializer)
		{
			writer.ThrowIfNull(nameof(writer));
			value.ThrowIfNull(nameof(value));

			// The base properties come first, so timeRaised is always the last property written.
			base.Serialize(writer, value, serializer);

			writer.Write(PropertyNameTimeRaised, value.TimeRaised);
		}

		protected override bool DeserializeString(ref Message existingValue, string propertyName, string value)
		{
			// Because && binds tighter than ||, the date path runs only when the base rejects the
			// property and the string parses as a date. For example, a timeRaised string matches
			// neither name nor domain, parses, and is stored by DeserializeDateTime.
			return base.DeserializeString(ref existingValue, propertyName, value) || TryParseDateTime(value, out var dateTime) && DeserializeDateTime(ref existingValue, propertyName, dateTime);
		}

		protected override bool DeserializeDateTime(ref Message existingValue, string propertyName, DateTime value)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			// Only timeRaised is accepted; any other date-like property is reported as unhandled.
			if (propertyName == PropertyNameTimeRaised)
			{
				existingValue.TimeRaised = value;
			}
			else
			{
				return false;
			}

			return true;
		}

		#endregion Methods – /Implementations/Overrides of DirectJsonConverter<Struct>

		#region Properties – Static

		/// <summary>
		/// Wraps CreateAdvancedConverter in a Slow so the advanced message converter can be handed
		/// out as an ISlow.
		/// </summary>
		public static Slow<DirectMessageJsonConverter> SlowAdvancedConverter
			{ get; }
			= new Slow<DirectMessageJsonConverter>(CreateAdvancedConverter);

		/// <summary>
		/// Created during static initialization by its own CreateAdvancedConverter call, separate
		/// from the instance SlowAdvancedConverter builds.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "Does not affect performance")]
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Does not require explicit static constructor")]
		public static DirectMessageJsonConverter AdvancedConverter
			{ get; }
			= CreateAdvancedConverter();

		#endregion Properties – /Static
	}
}
