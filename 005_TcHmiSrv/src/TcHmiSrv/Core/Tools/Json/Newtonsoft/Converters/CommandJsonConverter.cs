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
  /// Deserializes a <see cref="Command"/> instance from TwinCAT HMI JSON or serializes a <see cref="Command"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>One of the instances <see cref="DefaultConverter"/> and <see cref="AdvancedConverter"/> can be used.</para>
  /// </summary>
  /// <remarks>
  /// If <see cref="AdvancedConverter"/> is used for serializing a <see cref="Command"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:
  /// <list type="bullet">
  /// <item><description><c>commandName</c></description></item>
  /// <item><description><c>context</c></description></item>
  /// <item><description><c>parameters</c></description></item>
  /// <item><description><c>isActive</c></description></item>
  /// <item><description><c>finished</c></description></item>
  /// </list>
  /// <para>Otherwise the following JSON property names are used for serializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>name</c></description></item>
  /// <item><description><c>parameter</c></description></item>
  /// </list>
  /// <para>If <see cref="AdvancedConverter"/> is used for deserializing a <see cref="Command"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:</para>
  /// <list type="bullet">
  /// <item><description><c>commandName</c></description></item>
  /// <item><description><c>context</c></description></item>
  /// <item><description><c>parameters</c></description></item>
  /// <item><description><c>isActive</c></description></item>
  /// <item><description><c>finished</c></description></item>
  /// </list>
  /// <para>Otherwise the following JSON property names are used for deserializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>name</c></description></item>
  /// <item><description><c>parameter</c></description></item>
  /// </list>
  /// </remarks>
  public class CommandJsonConverter
    : JsonConverter<Command>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override Command ReadJson(JsonReader reader, Type objectType, Command existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, Command value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="CommandJsonConverter"/>.</summary>
    private CommandJsonConverter(bool enableAdvancedConversions)
      => _directConverter = enableAdvancedConversions ? s_slowDirectAdvancedConverter.Value : s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="CommandJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static CommandJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A shared instance of <see cref="CommandJsonConverter"/> with conversion support for advanced scenarios.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static CommandJsonConverter AdvancedConverter
      => s_slowAdvancedConverter.Value;

    /// <summary>A function that creates a new <see cref="CommandJsonConverter"/> instance.</summary>
    private static CommandJsonConverter CreateConverter()
      => new CommandJsonConverter(false);

    /// <summary>A function that creates a new <see cref="CommandJsonConverter"/> instance with conversion support for advanced scenarios.</summary>
    private static CommandJsonConverter CreateAdvancedConverter()
      => new CommandJsonConverter(true);

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<Command> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="CommandJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<CommandJsonConverter> s_slowConverter
      = new Slow<CommandJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="CommandJsonConverter"/> with conversion support for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<CommandJsonConverter> s_slowAdvancedConverter
      = new Slow<CommandJsonConverter>(CreateAdvancedConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Command}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Command>> s_slowDirectConverter = SlowDirectJsonConverter<Command, DirectCommandJsonConverter>.SlowConverter;

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Command}"/> supporting a conversion for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Command>> s_slowDirectAdvancedConverter = DirectCommandJsonConverter.SlowAdvancedConverter;
  }
}
