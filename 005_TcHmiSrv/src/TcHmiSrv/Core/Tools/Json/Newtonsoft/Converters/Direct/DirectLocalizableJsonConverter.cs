/*
 * Shared base for converting localizable objects, those with a name, domain, parameters and
 * severity, to and from JSON objects. Serialize writes name and domain, then the parameters
 * through a lazily resolved value converter when they are present, then severity as an integer.
 * Reading is split by property name across the object, number and string overrides. Derived
 * converters supply SetDomain and SetSeverity, through which the domain and severity are stored,
 * and may extend the property set and the overrides.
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
	internal abstract class DirectLocalizableJsonConverter<TLocalizable, TConverter> : SlowDirectJsonConverter<TLocalizable, TConverter>
		where TLocalizable : class, ILocalizable
		where TConverter : DirectJsonConverter<TLocalizable>, new()
	{
		#region Fields

		private const string PropertyNameName = "name";
		private const string PropertyNameDomain = "domain";
		private const string PropertyNameParameters = "parameters";
		private const string PropertyNameSeverity = "severity";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ISlow<DirectJsonConverter<Value>> _slowValueConverter;

		#endregion Fields

		#region Constructors

		protected DirectLocalizableJsonConverter(ISlow<DirectJsonConverter<Value>> slowValueConverter)
			: base(JsonType.Object)
		{
			// A null value converter throws here rather than at the first nested conversion.
			_slowValueConverter = slowValueConverter ?? throw new ArgumentNullException(nameof(slowValueConverter));
		}

		#endregion Constructors

		#region Methods – Abstract

		protected abstract void SetDomain(TLocalizable localizable, string domain);

		protected abstract void SetSeverity(TLocalizable localizable, Severity severity);

		#endregion Methods – /Abstract

		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DirectJsonConverter<Value> ValueConverter
			=> _slowValueConverter.Value;

		protected override HashSet<string> PropertyNames
			=> new HashSet<string> { PropertyNameName, PropertyNameDomain, PropertyNameSeverity };

		#endregion Properties

		#region Methods – Static

		private static void SetParameters(TLocalizable localizable, Value parameters)
		{
			// Clears the existing parameters first, so a read replaces rather than merges them,
			// and a null result leaves the collection empty.
			var loc_parameters = localizable.Parameters;
			loc_parameters.Clear();

			if (parameters != null)
			{
				var type = parameters.Type;
				// Only map and struct values are accepted, and their key-value entries are copied
				// one by one. Any other value type throws ArgumentException after the existing
				// parameters have already been cleared.
				if (type == ValueType.Map || type == ValueType.Struct)
				{
					foreach (KeyValuePair<string, Value> tuple in parameters)
					{
						loc_parameters.Add(tuple);
					}
				}
				else
				{
					throw new ArgumentException("The specified parameters must be a map or struct.", PropertyNameParameters);
				}
			}
		}

		#endregion Methods – /Static

		#region Methods – Implementations/Overrides of DirectJsonConverter<TLocalizable>

		protected override void Serialize(JsonWriter writer, TLocalizable value, JsonSerializer serializer)
		{
			writer.ThrowIfNull(nameof(writer));
			value.ThrowIfNull(nameof(value));

			writer.Write(PropertyNameName, value.Name);
			writer.Write(PropertyNameDomain, value.Domain);

			var parameters = value.Parameters;
			// Parameters are omitted from the output when null.
			if (parameters != null)
			{
				writer.WritePropertyName(PropertyNameParameters);
				ValueConverter.WriteJsonGeneric(writer, parameters, serializer);
			}

			// Severity is written as its integer, which DeserializeNumber casts back to Severity.
			writer.Write(PropertyNameSeverity, Convert.ToInt32(value.Severity, CultureInfo.InvariantCulture));
		}

		protected override bool DeserializeObject(ref TLocalizable existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator validator)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			if (propertyName == PropertyNameParameters)
			{
				var parameters = ValueConverter.ReadJsonGeneric(reader, serializer);
				SetParameters(existingValue, parameters);
			}
			else
			{
				return false;
			}

			return true;
		}

		protected override bool DeserializeNumber(ref TLocalizable existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
		{
			if (propertyName == PropertyNameSeverity)
			{
				// The number is converted to int, cast to Severity and stored through the derived
				// class's SetSeverity.
				SetSeverity(existingValue, (Severity)Convert.ToInt32(value, CultureInfo.InvariantCulture));
			}
			else
			{
				return false;
			}

			return true;
		}

		protected override bool DeserializeString(ref TLocalizable existingValue, string propertyName, string value)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			switch (propertyName)
			{
				case PropertyNameName:
					existingValue.Name = value;
					break;
				case PropertyNameDomain:
					// Domain goes through the abstract SetDomain, while Name is assigned directly
					// on the localizable.
					SetDomain(existingValue, value);
					break;
				default:
					return false;
			}

			return true;
		}

		#endregion Methods – /Implementations/Overrides of DirectJsonConverter<TLocalizable>
	}
}
