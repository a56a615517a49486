/*
 * Converts Session objects to and from flat JSON objects, with id, user and locale as strings and
 * socketId and endpointInfo as numbers. Serialize writes all five properties in a fixed order.
 * Reading dispatches numbers and strings by property name into a new Session and reports unknown
 * names as unhandled.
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

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
	internal sealed class DirectSessionJsonConverter : SlowDirectJsonConverter<Session, DirectSessionJsonConverter>
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string PropertyNameId = "id";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string PropertyNameUser = "user";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string PropertyNameLocale = "locale";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string PropertyNameSocketId = "socketId";
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const string PropertyNameEndpointInfo = "endpointInfo";

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Holds no nested converters, so the parameterless constructor only fixes the JSON type as
		/// an object.
		/// </summary>
		public DirectSessionJsonConverter()
			: base(JsonType.Object)
		{ }

		#endregion Constructors

		#region Properties

		protected override HashSet<string> PropertyNames
			=> new HashSet<string> { PropertyNameId, PropertyNameUser, PropertyNameLocale, PropertyNameSocketId, PropertyNameEndpointInfo };

		/// <summary>
		/// Returns a new Session on each access, filled in place by the Deserialize overrides.
		/// </summary>
		protected override Session ExistingValue
			=> new Session();

		#endregion Properties

		#region Methods – Implementations/Overrides of DirectJsonConverter<Struct>

		protected override void Serialize(JsonWriter writer, Session value, JsonSerializer serializer)
		{
			writer.ThrowIfNull(nameof(writer));
			value.ThrowIfNull(nameof(value));

			writer.Write(PropertyNameId, value.Id);
			writer.Write(PropertyNameUser, value.User);
			writer.Write(PropertyNameLocale, value.Locale);
			writer.Write(PropertyNameSocketId, value.SocketId);
			// EndpointInfo is written as its integer, and DeserializeNumber casts it back from
			// int.
			writer.Write(PropertyNameEndpointInfo, Convert.ToInt32(value.EndpointInfo, CultureInfo.InvariantCulture));
		}

		protected override bool DeserializeNumber(ref Session existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			switch (propertyName)
			{
				case PropertyNameSocketId:
					// Convert.ToUInt32 throws OverflowException for a negative or too-large
					// number, for example -1.
					existingValue.SocketId = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
					break;
				case PropertyNameEndpointInfo:
					// The integer is cast to EndpointInfo as it stands.
					existingValue.EndpointInfo = (EndpointInfo)Convert.ToInt32(value, CultureInfo.InvariantCulture);
					break;
				default:
					return false;
			}

			return true;
		}

		protected override bool DeserializeString(ref Session existingValue, string propertyName, string value)
		{
			existingValue.ThrowIfNull(nameof(existingValue));

			switch (propertyName)
			{
				// The strings are stored exactly as read, with no trimming.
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

		#endregion Methods – /Implementations/Overrides of DirectJsonConverter<Struct>
	}
}
