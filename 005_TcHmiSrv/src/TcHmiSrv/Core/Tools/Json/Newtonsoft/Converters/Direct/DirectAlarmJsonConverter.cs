using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using Newtonsoft.Json;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
  /// <summary>
  /// Deserializes a <see cref="Alarm"/> instance or serializes a <see cref="Alarm"/> instance using this converter.
  /// </summary>
  /// <remarks>
  /// If <see cref="AdvancedConverter"/> is used for conversions then the following JSON property names
  /// are used for advanced conversions without breaking the data related to this class:
  /// <list type="bullet">
  /// <item><description><c>id</c></description></item>
  /// <item><description><c>timeRaised</c></description></item>
  /// <item><description><c>timeCleared</c></description></item>
  /// <item><description><c>timeConfirmed</c></description></item>
  /// <item><description><c>confirmationState</c></description></item>
  /// <item><description><c>isActive</c></description></item>
  /// </list>
  /// <para>Otherwise the following JSON property names are used for serializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>alarmState</c></description></item>
  /// </list>
  /// <para>If <see cref="AdvancedConverter"/> is used for deserializing a <see cref="Alarm"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:</para>
  /// <list type="bullet">
  /// <item><description><c>id</c></description></item>
  /// <item><description><c>timeRaised</c></description></item>
  /// <item><description><c>timeCleared</c></description></item>
  /// <item><description><c>timeConfirmed</c></description></item>
  /// <item><description><c>alarmState</c></description></item>
  /// <item><description><c>confirmationState</c></description></item>
  /// <item><description><c>isActive</c></description></item>
  /// </list>
  /// <para>Otherwise the following JSON property names are used for deserializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// </list>
  /// <para>Threading: This class is thread-safe.</para>
  /// </remarks>
  internal sealed class DirectAlarmJsonConverter
    : DirectLocalizableJsonConverter<Alarm, DirectAlarmJsonConverter>
  {
    /// <summary>
    /// These names are the JSON wire format shared by both conversion modes, so renaming one breaks
    /// existing payloads. The set added to PropertyNames must stay in step with the cases in the
    /// Deserialize methods below.
    /// </summary>
    private const string PropertyNameId = "id";
    private const string PropertyNameTimeRaised = "timeRaised";
    private const string PropertyNameTimeCleared = "timeCleared";
    private const string PropertyNameTimeConfirmed = "timeConfirmed";
    private const string PropertyNameAlarmState = "alarmState";
    private const string PropertyNameConfirmationState = "confirmationState";
    private const string PropertyNameIsActive = "isActive";

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] // to reduce debug output
    private readonly bool _advancedConversionsEnabled;

    /// <summary>
    /// Private: Instantiates a <see cref="DirectAlarmJsonConverter"/>.
    /// </summary>
    /// <param name="slowValueConverter">A <see cref="ISlow{T}"/> to a <see cref="DirectValueJsonConverter"/>.</param>
    /// <param name="enableAdvancedConversions"><c>true</c> to use advanced naming and data types, <c>false</c> otherwise.</param>
    private DirectAlarmJsonConverter(ISlow<DirectJsonConverter<Value>> slowValueConverter, bool enableAdvancedConversions)
      : base(slowValueConverter)
      => _advancedConversionsEnabled = enableAdvancedConversions;

    /// <summary>
    /// Public: Instantiates a <see cref="DirectAlarmJsonConverter"/>.
    /// </summary>
    public DirectAlarmJsonConverter()
      : this(DirectValueJsonConverter.SlowConverter, false)
    {
    }

    /// <summary>Gets the names of all possible JSON properties handled by this converter.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    protected override HashSet<string> PropertyNames
      => new HashSet<string>(base.PropertyNames.Concat(new[] // merge allowed properties for both the base and this converter, no duplicates
        {
          PropertyNameId,
          PropertyNameTimeRaised,
          PropertyNameTimeCleared,
          PropertyNameTimeConfirmed,
          PropertyNameConfirmationState,
          PropertyNameIsActive,
        }));

    /// <summary>
    /// Gets a new instance of <see cref="Alarm"/>.
    /// </summary>
    protected override Alarm ExistingValue
      => new Alarm();

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="DirectAlarmJsonConverter"/> with conversion support for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Slow<DirectAlarmJsonConverter> SlowAdvancedConverter { get; }
      = new Slow<DirectAlarmJsonConverter>(CreateAdvancedConverter);

    /// <summary>A shared instance of <see cref="DirectAlarmJsonConverter"/> with conversion support for advanced scenarios.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static DirectAlarmJsonConverter AdvancedConverter { get; }
      = CreateAdvancedConverter();

    /// <summary>
    /// A function that creates a new <see cref="DirectAlarmJsonConverter"/> instance with conversion support for advanced scenarios.
    /// </summary>
    private static DirectAlarmJsonConverter CreateAdvancedConverter()
      => new DirectAlarmJsonConverter(DirectValueJsonConverter.SlowAdvancedConverter, true);

    /// <summary>
    /// Overridden: Sets <see cref="Alarm.Domain"/>.
    /// </summary>
    protected override void SetDomain(Alarm localizable, string domain)
    {
      // The instance passed in is filled in place, so it must not be null.
      ArgumentNullExceptionExtensions.ThrowIfNull(localizable, nameof(localizable));
      localizable.Domain = domain;
    }

    /// <summary>
    /// Overridden: Sets <see cref="Alarm.Severity"/>.
    /// </summary>
    protected override void SetSeverity(Alarm localizable, Severity severity)
    {
      ArgumentNullExceptionExtensions.ThrowIfNull(localizable, nameof(localizable));
      localizable.Severity = severity;
    }

    /// <summary>
    /// Overridden: Serializes <paramref name="value"/> as a JSON object to <paramref name="writer"/>.
    /// </summary>
    /// <exception cref="JsonWriterException">If data cannot be serialized by this converter.</exception>
    protected override void Serialize(JsonWriter writer, Alarm value, JsonSerializer serializer)
    {
      ArgumentNullExceptionExtensions.ThrowIfNull(writer, nameof(writer));
      ArgumentNullExceptionExtensions.ThrowIfNull(value, nameof(value));

      // The base writes the common properties first, so they come before the alarm-specific ones
      // in the object.
      base.Serialize(writer, value, serializer); // writes common base properties such as Name, Domain, Severity

      // The id is written in both modes. In advanced mode alarmState is the only property left
      // out.
      writer.Write(PropertyNameId, value.Id);

      writer.Write(PropertyNameTimeRaised, value.TimeRaised);

      writer.WritePropertyName(PropertyNameTimeCleared);
      var timeCleared = value.TimeCleared;
      // The Unix epoch serves as the "not cleared" marker. It goes out as JSON null, and
      // DeserializeNull maps null back to the epoch, so the value survives a round trip. A real
      // clear time exactly at the epoch cannot be told apart from "never cleared".
      if (timeCleared == UnixTime.UnixEpoch)
        writer.WriteNull();
      else
        writer.Write(timeCleared);

      writer.WritePropertyName(PropertyNameTimeConfirmed);
      var timeConfirmed = value.TimeConfirmed;
      // Same epoch-as-null rule as timeCleared, mirrored in DeserializeNull.
      if (timeConfirmed == UnixTime.UnixEpoch)
        writer.WriteNull();
      else
        writer.Write(timeConfirmed);

      // alarmState is written only in default mode; advanced output leaves it out. This method
      // does not read alarmState back, and PropertyNames here does not list it.
      if (!_advancedConversionsEnabled)
        writer.Write(PropertyNameAlarmState, (int)value.AlarmState);

      // The confirmation state is written as its numeric value, which DeserializeNumber reads back
      // by casting the int.
      writer.Write(PropertyNameConfirmationState, (int)value.ConfirmationState);

      writer.Write(PropertyNameIsActive, value.IsActive);
    }

    /// <summary>
    /// Overridden: Deserializes a JSON bool value passing the value <paramref name="value"/> using a certain property and the existing value <paramref name="existingValue"/>.
    /// </summary>
    /// <returns><c>true</c> if the value was recognized and assigned to <paramref name="existingValue"/>, <c>false</c> otherwise.</returns>
    protected override bool DeserializeBool(ref Alarm existingValue, string propertyName, bool value)
    {
      // ref lets an override swap the instance, but this one only sets properties on the instance
      // it is given.
      ArgumentNullExceptionExtensions.ThrowIfNull(existingValue, nameof(existingValue));

      // Only isActive is handled here, and the base is not consulted for bool values.
      switch (propertyName)
      {
        case PropertyNameIsActive:
          existingValue.IsActive = value;
          break;
        default:
          return false;
      }

      // Returning true marks the property as consumed. Returning false leaves the name to be
      // handled elsewhere.
      return true; // value handled
    }

    /// <summary>
    /// Overridden: Deserializes a JSON number value passing the value <paramref name="value"/> using a certain property and the existing value <paramref name="existingValue"/>.
    /// </summary>
    /// <returns><c>true</c> if the value was recognized and assigned to <paramref name="existingValue"/>, <c>false</c> otherwise.</returns>
    protected override bool DeserializeNumber(ref Alarm existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator validator)
    {
      // Base properties are tried first, so a name the base handles never reaches the cases below.
      if (base.DeserializeNumber(ref existingValue, propertyName, value, ref validator)) // test base properties, e.g. Severity, Domain
        return true;

      switch (propertyName)
      {
        case PropertyNameId:
          // Convert.ToInt32 throws OverflowException when the number is outside the int range. A
          // fractional value is rounded to even, for example 2.5 becomes 2 and 3.5 becomes 4.
          existingValue.Id = Convert.ToInt32(value, CultureInfo.InvariantCulture);
          break;

        case PropertyNameConfirmationState:
          // The integer is cast to the enum without a range check, so any int number is accepted
          // and stored as is.
          existingValue.ConfirmationState = (AlarmConfirmationState)Convert.ToInt32(value, CultureInfo.InvariantCulture);
          break;

        default:
          return false;
      }

      return true; // value handled
    }

    /// <summary>
    /// Overridden: Deserializes a JSON string value passing the value <paramref name="value"/> using a certain property and the existing value <paramref name="existingValue"/>.
    /// </summary>
    /// <returns><c>true</c> if the value was recognized and assigned to <paramref name="existingValue"/>, <c>false</c> otherwise.</returns>
    protected override bool DeserializeString(ref Alarm existingValue, string propertyName, string value)
      => base.DeserializeString(ref existingValue, propertyName, value) // base properties?
        || (TryParseDateTime(value, out var dateTimeValue) // maybe a combined DateTime?
            && DeserializeDateTime(ref existingValue, propertyName, dateTimeValue)); // test specific string properties

    /// <summary>
    /// Overridden: Deserializes a JSON date time value passing the value <paramref name="value"/> using a certain property and the existing value <paramref name="existingValue"/>.
    /// </summary>
    /// <returns><c>true</c> if the value was recognized and assigned to <paramref name="existingValue"/>, <c>false</c> otherwise.</returns>
    protected override bool DeserializeDateTime(ref Alarm existingValue, string propertyName, DateTime value)
    {
      ArgumentNullExceptionExtensions.ThrowIfNull(existingValue, nameof(existingValue));

      // JSON times arrive as strings; DeserializeString parses them and routes them here. Only the
      // three time properties are taken; any other name returns false.
      switch (propertyName)
      {
        case PropertyNameTimeRaised:
          existingValue.TimeRaised = value;
          break;

        case PropertyNameTimeCleared:
          existingValue.TimeCleared = value;
          break;

        case PropertyNameTimeConfirmed:
          existingValue.TimeConfirmed = value;
          break;

        default:
          return false;
      }

      return true; // value handled
    }

    /// <summary>
    /// Overridden: Deserializes a JSON Null value using a certain property and the existing value <paramref name="existingValue"/>.
    /// </summary>
    /// <returns><c>true</c> if the value was recognized and assigned to <paramref name="existingValue"/>, <c>false</c> otherwise.</returns>
    protected override bool DeserializeNull(ref Alarm existingValue, string propertyName)
    {
      ArgumentNullExceptionExtensions.ThrowIfNull(existingValue, nameof(existingValue));

      switch (propertyName)
      {
        case PropertyNameTimeCleared:
          // The reverse of the null written in Serialize. The epoch restores the "unset" state
          // that Serialize checks for.
          existingValue.TimeCleared = UnixTime.UnixEpoch;
          break;

        case PropertyNameTimeConfirmed:
          existingValue.TimeConfirmed = UnixTime.UnixEpoch;
          break;

        default:
          return false;
      }

      return true; // value handled
    }
  }
}
