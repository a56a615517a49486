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
  /// Deserializes a <see cref="CommandGroup"/> instance from TwinCAT HMI JSON or serializes a <see cref="CommandGroup"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>One of the instances <see cref="DefaultConverter"/> and <see cref="AdvancedConverter"/> can be used.</para>
  /// </summary>
  /// <remarks>
  /// If <see cref="AdvancedConverter"/> is used for serializing a <see cref="CommandGroup"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:
  /// <list type="bullet"><item><description>n/a</description></item></list>
  /// <para>Otherwise the following JSON property names are used for serializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>commands</c></description></item>
  /// </list>
  /// <para>If <see cref="AdvancedConverter"/> is used for deserializing a <see cref="CommandGroup"/> instance then the following JSON property names are used for advanced conversions without breaking the data related to this class:</para>
  /// <list type="bullet"><item><description>n/a</description></item></list>
  /// <para>Otherwise the following JSON property names are used for deserializing without <see cref="AdvancedConverter"/>:</para>
  /// <list type="bullet">
  /// <item><description><c>commands</c></description></item>
  /// </list>
  /// </remarks>
  public class CommandGroupJsonConverter
    : JsonConverter<CommandGroup>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override CommandGroup ReadJson(JsonReader reader, Type objectType, CommandGroup existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, CommandGroup value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="CommandGroupJsonConverter"/>.</summary>
    private CommandGroupJsonConverter(bool enableAdvancedConversions)
      => _directConverter = enableAdvancedConversions ? s_slowDirectAdvancedConverter.Value : s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="CommandGroupJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static CommandGroupJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A shared instance of <see cref="CommandGroupJsonConverter"/> with conversion support for advanced scenarios.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static CommandGroupJsonConverter AdvancedConverter
      => s_slowAdvancedConverter.Value;

    /// <summary>A function that creates a new <see cref="CommandGroupJsonConverter"/> instance.</summary>
    private static CommandGroupJsonConverter CreateConverter()
      => new CommandGroupJsonConverter(false);

    /// <summary>A function that creates a new <see cref="CommandGroupJsonConverter"/> instance with conversion support for advanced scenarios.</summary>
    private static CommandGroupJsonConverter CreateAdvancedConverter()
      => new CommandGroupJsonConverter(true);

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<CommandGroup> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="CommandGroupJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<CommandGroupJsonConverter> s_slowConverter
      = new Slow<CommandGroupJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="CommandGroupJsonConverter"/> with conversion support for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<CommandGroupJsonConverter> s_slowAdvancedConverter
      = new Slow<CommandGroupJsonConverter>(CreateAdvancedConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{CommandGroup}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<CommandGroup>> s_slowDirectConverter = SlowDirectJsonConverter<CommandGroup, DirectCommandGroupJsonConverter>.SlowConverter;

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{CommandGroup}"/> supporting a conversion for advanced scenarios.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<CommandGroup>> s_slowDirectAdvancedConverter = DirectCommandGroupJsonConverter.SlowAdvancedConverter;
  }
}
