using System;
using System.Diagnostics;
using Internals.Json.Newtonsoft.Converters;
using Internals.Synchronization;
using Newtonsoft.Json;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters
{
  /// <summary>
  /// <para>
  /// Deserializes a <see cref="Alarm"/> instance from TwinCAT HMI JSON or serializes a <see cref="Alarm"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>One of the instances <see cref="DefaultConverter"/> and <see cref="AdvancedConverter"/> can be used.</para>
  /// </summary>
  /// <example>
  /// Use case for <see cref="AdvancedConverter"/>: Required representation of JSON to communicate with TwinCAT PLC for advanced scenarios.
  /// This instance does not block/block following array elements when an error occurs while deserializing/serializing an individual array element.
  /// </example>
  /// <remarks>
  /// If <see cref="AdvancedConverter"/> is used for serializing a <see cref="Alarm"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:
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
  /// </remarks>
  public class AlarmJsonConverter
    : JsonConverter<Alarm>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override Alarm ReadJson(JsonReader reader, Type objectType, Alarm existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, Alarm value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="AlarmJsonConverter"/>.</summary>
    private AlarmJsonConverter(bool enableAdvancedConversions)
      => _directConverter = enableAdvancedConversions ? s_slowDirectAdvancedConverter.Value : s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="AlarmJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static AlarmJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A shared instance of <see cref="AlarmJsonConverter"/> with conversion support for advanced scenarios.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static AlarmJsonConverter AdvancedConverter
      => s_slowAdvancedConverter.Value;

    /// <summary>A function that creates a new <see cref="AlarmJsonConverter"/> instance.</summary>
    private static AlarmJsonConverter CreateConverter()
      => new AlarmJsonConverter(false);

    /// <summary>A function that creates a new <see cref="AlarmJsonConverter"/> instance with conversion support for advanced scenarios.</summary>
    private static AlarmJsonConverter CreateAdvancedConverter()
      => new AlarmJsonConverter(true);

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<Alarm> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="AlarmJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<AlarmJsonConverter> s_slowConverter
      = new Slow<AlarmJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="AlarmJsonConverter"/> with conversion support for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<AlarmJsonConverter> s_slowAdvancedConverter
      = new Slow<AlarmJsonConverter>(CreateAdvancedConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Alarm}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Alarm>> s_slowDirectConverter = SlowDirectJsonConverter<Alarm, DirectAlarmJsonConverter>.SlowConverter;

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Alarm}"/> supporting a conversion for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Alarm>> s_slowDirectAdvancedConverter = DirectAlarmJsonConverter.SlowAdvancedConverter;
  }
}
