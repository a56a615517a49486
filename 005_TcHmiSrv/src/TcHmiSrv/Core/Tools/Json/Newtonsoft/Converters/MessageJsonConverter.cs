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
  /// Deserializes a <see cref="Message"/> instance from TwinCAT HMI JSON or serializes a <see cref="Message"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>One of the instances <see cref="DefaultConverter"/> and <see cref="AdvancedConverter"/> can be used.</para>
  /// </summary>
  /// <remarks>
  /// If <see cref="AdvancedConverter"/> is used for serializing a <see cref="Message"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:
  /// <list type="bullet">
  /// <item><description><c>timeStamp</c></description></item>
  /// </list>
  /// <para>Otherwise the following JSON property names are used for serializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>message</c></description></item>
  /// <item><description><c>additionalParams</c></description></item>
  /// </list>
  /// <para>If <see cref="AdvancedConverter"/> is used for deserializing a <see cref="Message"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:</para>
  /// <list type="bullet">
  /// <item><description><c>timeStamp</c></description></item>
  /// </list>
  /// <para>Otherwise the following JSON property names are used for deserializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>message</c></description></item>
  /// <item><description><c>additionalParams</c></description></item>
  /// </list>
  /// </remarks>
  public class MessageJsonConverter
    : JsonConverter<Message>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override Message ReadJson(JsonReader reader, Type objectType, Message existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, Message value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="MessageJsonConverter"/>.</summary>
    private MessageJsonConverter(bool enableAdvancedConversions)
      => _directConverter = enableAdvancedConversions ? s_slowDirectAdvancedConverter.Value : s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="MessageJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static MessageJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A shared instance of <see cref="MessageJsonConverter"/> with conversion support for advanced scenarios.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static MessageJsonConverter AdvancedConverter
      => s_slowAdvancedConverter.Value;

    /// <summary>A function that creates a new <see cref="MessageJsonConverter"/> instance.</summary>
    private static MessageJsonConverter CreateConverter()
      => new MessageJsonConverter(false);

    /// <summary>A function that creates a new <see cref="MessageJsonConverter"/> instance with conversion support for advanced scenarios.</summary>
    private static MessageJsonConverter CreateAdvancedConverter()
      => new MessageJsonConverter(true);

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<Message> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="MessageJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<MessageJsonConverter> s_slowConverter
      = new Slow<MessageJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="MessageJsonConverter"/> with conversion support for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<MessageJsonConverter> s_slowAdvancedConverter
      = new Slow<MessageJsonConverter>(CreateAdvancedConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Message}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Message>> s_slowDirectConverter = SlowDirectJsonConverter<Message, DirectMessageJsonConverter>.SlowConverter;

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Message}"/> supporting a conversion for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Message>> s_slowDirectAdvancedConverter = DirectMessageJsonConverter.SlowAdvancedConverter;
  }
}
