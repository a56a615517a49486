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
  /// Deserializes a <see cref="Context"/> instance from TwinCAT HMI JSON or serializes a <see cref="Context"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>Only the DefaultConverter instance can be used.</para>
  /// </summary>
  /// <remarks>
  /// The following JSON property names are used for serializing/deserializing a <see cref="Context"/> instance:
  /// <list type="bullet">
  /// <item><description><c>user</c></description></item>
  /// <item><description><c>fileName</c></description></item>
  /// <item><description><c>lineNo</c></description></item>
  /// <item><description><c>correlator</c></description></item>
  /// </list>
  /// </remarks>
  public class ContextJsonConverter
    : JsonConverter<Context>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override Context ReadJson(JsonReader reader, Type objectType, Context existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, Context value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="ContextJsonConverter"/>.</summary>
    private ContextJsonConverter()
      => _directConverter = s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="ContextJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static ContextJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A function that creates a new <see cref="ContextJsonConverter"/> instance.</summary>
    private static ContextJsonConverter CreateConverter()
      => new ContextJsonConverter();

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<Context> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="ContextJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<ContextJsonConverter> s_slowConverter
      = new Slow<ContextJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Context}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Context>> s_slowDirectConverter = SlowDirectJsonConverter<Context, DirectContextJsonConverter>.SlowConverter;
  }
}
