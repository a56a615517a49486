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
  /// Deserializes a <see cref="Event"/> instance from TwinCAT HMI JSON or serializes a <see cref="Event"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>One of the instances <see cref="DefaultConverter"/> and <see cref="AdvancedConverter"/> can be used.</para>
  /// </summary>
  /// <example>
  /// Use case for <see cref="AdvancedConverter"/>: Required representation of JSON to communicate with TwinCAT PLC for advanced scenarios.
  /// This instance does not block/block following array elements when an error occurs while deserializing/serializing an individual array element.
  /// </example>
  /// <remarks>
  /// If <see cref="AdvancedConverter"/> is used for serializing a <see cref="Event"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:
  /// <list type="bullet"><item><description>n/a</description></item></list>
  /// <para>Otherwise the following JSON property names are used for serializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>severity</c></description></item>
  /// <item><description><c>context</c></description></item>
  /// </list>
  /// <para>If <see cref="AdvancedConverter"/> is used for deserializing a <see cref="Event"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:</para>
  /// <list type="bullet"><item><description>n/a</description></item></list>
  /// <para>Otherwise the following JSON property names are used for deserializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>eventName</c></description></item>
  /// <item><description><c>severity</c></description></item>
  /// <item><description><c>context</c></description></item>
  /// </list>
  /// </remarks>
  public class EventJsonConverter
    : JsonConverter<Event>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override Event ReadJson(JsonReader reader, Type objectType, Event existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, Event value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="EventJsonConverter"/>.</summary>
    private EventJsonConverter(bool enableAdvancedConversions)
      => _directConverter = enableAdvancedConversions ? s_slowDirectAdvancedConverter.Value : s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="EventJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static EventJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A shared instance of <see cref="EventJsonConverter"/> with conversion support for advanced scenarios.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static EventJsonConverter AdvancedConverter
      => s_slowAdvancedConverter.Value;

    /// <summary>A function that creates a new <see cref="EventJsonConverter"/> instance.</summary>
    private static EventJsonConverter CreateConverter()
      => new EventJsonConverter(false);

    /// <summary>A function that creates a new <see cref="EventJsonConverter"/> instance with conversion support for advanced scenarios.</summary>
    private static EventJsonConverter CreateAdvancedConverter()
      => new EventJsonConverter(true);

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<Event> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="EventJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<EventJsonConverter> s_slowConverter
      = new Slow<EventJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="EventJsonConverter"/> with conversion support for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<EventJsonConverter> s_slowAdvancedConverter
      = new Slow<EventJsonConverter>(CreateAdvancedConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Event}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Event>> s_slowDirectConverter = SlowDirectJsonConverter<Event, DirectEventJsonConverter>.SlowConverter;

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Event}"/> supporting a conversion for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Event>> s_slowDirectAdvancedConverter = DirectEventJsonConverter.SlowAdvancedConverter;
  }
}
