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
  /// Deserializes a <see cref="Session"/> instance from TwinCAT HMI JSON or serializes a <see cref="Session"/> instance to TwinCAT HMI JSON.
  /// The cultures of the JSON data must adhere to <see cref="System.Globalization.CultureInfo.InvariantCulture"/>.
  /// </para>
  /// <para>Only the DefaultConverter instance can be used.</para>
  /// </summary>
  /// <remarks>
  /// The following JSON property names are used for serializing/deserializing a <see cref="Session"/> instance:
  /// <list type="bullet">
  /// <item><description><c>sessionID</c></description></item>
  /// </list>
  /// </remarks>
  public class SessionJsonConverter
    : JsonConverter<Session>
  {
    /// <inheritdoc cref="JsonConverter.ReadJson(JsonReader, Type, object, JsonSerializer)"/>
    public override Session ReadJson(JsonReader reader, Type objectType, Session existingValue, bool hasExistingValue, JsonSerializer serializer)
      => _directConverter.ReadJson(reader, objectType, existingValue, hasExistingValue, serializer);

    /// <inheritdoc cref="JsonConverter.WriteJson(JsonWriter, object, JsonSerializer)"/>
    public override void WriteJson(JsonWriter writer, Session value, JsonSerializer serializer)
      => _directConverter.WriteJsonGeneric(writer, value, serializer);

    /// <summary>Private: Instantiates a <see cref="SessionJsonConverter"/>.</summary>
    private SessionJsonConverter()
      => _directConverter = s_slowDirectConverter.Value;

    /// <summary>A shared instance of <see cref="SessionJsonConverter"/>.</summary>
    /// <remarks>This property is thread-safe.</remarks>
    public static SessionJsonConverter DefaultConverter
      => s_slowConverter.Value;

    /// <summary>A function that creates a new <see cref="SessionJsonConverter"/> instance.</summary>
    private static SessionJsonConverter CreateConverter()
      => new SessionJsonConverter();

    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DirectJsonConverter<Session> _directConverter;

    /// <summary>
    /// Lazily initialized field holding a shared instance of <see cref="SessionJsonConverter"/>.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Slow<SessionJsonConverter> s_slowConverter
      = new Slow<SessionJsonConverter>(CreateConverter);

    /// <summary>
    /// Lazily initialized field holding a reference to a <see cref="DirectJsonConverter{Session}"/> supporting a default conversion.
    /// </summary>
    /// <remarks>This field is thread-safe.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ISlow<DirectJsonConverter<Session>> s_slowDirectConverter = SlowDirectJsonConverter<Session, DirectSessionJsonConverter>.SlowConverter;
  }
}
