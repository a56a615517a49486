/*
 * Reads and writes RequestData as a JSON object: a numeric id, an optional nested context and a
 * nested command. Context and command are delegated to ContextDataJsonConverter and
 * CommandDataJsonConverter through ISlow wrappers. Three public pass-throughs, SerializeRequest,
 * DeserializeRequest and DeserializeConvertible, expose the protected overrides, so
 * ResponseDataJsonConverter can write and read a request's fields flat inside its own object.
 * PublicPropertyNames is public so that the response converter can report the same names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using Newtonsoft.Json;
using TcHmiExtensionContainer.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Converters.Data
{
  internal sealed class RequestDataJsonConverter : ConstrainedDirectJsonConverter<RequestData>
  {
    /// <summary>
    /// Both wrappers are checked for null in the constructor and resolved on each use through the
    /// properties below.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<ContextDataJsonConverter> _slowContextDataConverter;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<CommandDataJsonConverter> _slowCommandDataConverter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ContextDataJsonConverter ContextDataConverter => _slowContextDataConverter.Value;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CommandDataJsonConverter CommandDataConverter => _slowCommandDataConverter.Value;

    /// <summary>
    /// Each access builds a new set holding id and command; context is not listed.
    /// </summary>
    protected override HashSet<string> PropertyNames => PublicPropertyNames;
    public static HashSet<string> PublicPropertyNames => new HashSet<string>()
    {
      nameof(RequestData.id),
      nameof(RequestData.command),
    };

    public static RequestDataJsonConverter Converter
    {
      get => new RequestDataJsonConverter(ContextDataJsonConverter.SlowConverter, CommandDataJsonConverter.SlowConverter);
    }

    [SuppressMessage("Style", "IDE0060")]
    private RequestDataJsonConverter(ISlow<ContextDataJsonConverter> slowContextDataConverter, ISlow<CommandDataJsonConverter> slowCommandDataConverter) : base(JsonType.Object)
    {
      _slowContextDataConverter = slowContextDataConverter ?? throw new ArgumentNullException(nameof(slowContextDataConverter));
      _slowCommandDataConverter = slowCommandDataConverter ?? throw new ArgumentNullException(nameof(slowCommandDataConverter));
    }

    [SuppressMessage("Minor Code Smell", "S1751", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S1172", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S3776", Justification = "Remove this and the serializer parameter, properties cannot be created directly.")]
    protected override void Serialize(JsonWriter writer, RequestData value, JsonSerializer serializer)
    {
      // Writes id first, then context only when present, then command.
      writer.Write(nameof(value.id), value.id);
      // A null context is omitted; on reading, an absent context leaves existingValue.context
      // unchanged.
      if (value.context.HasValue)
      {
        writer.WritePropertyName(nameof(value.context));
        ContextDataConverter.WriteJson(writer, value.context.Value, serializer);
      }
      writer.WritePropertyName(nameof(value.command));
      CommandDataConverter.WriteJson(writer, value.command, serializer);
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeObject(ref RequestData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(RequestData.context):
          // ReadJson returns a ContextData, which is converted implicitly to the nullable field.
          existingValue.context = ContextDataConverter.ReadJson(reader, serializer);
          break;
        case nameof(RequestData.command):
          existingValue.command = CommandDataConverter.ReadJson(reader, serializer);
          break;
        default:
          // Returning false lets a caller such as ResponseDataJsonConverter try its own names
          // next.
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeNumber(ref RequestData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(RequestData.id):
          // Convert.ToUInt32 throws OverflowException for a negative id or one above the UInt32
          // range, e.g. 4294967296.
          existingValue.id = Convert.ToUInt32(value);
          break;
        default:
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S4136", Justification = "Hide complexity.")]
    public void SerializeRequest(JsonWriter writer, RequestData value, JsonSerializer serializer)
    {
      Serialize(writer, value, serializer);
    }
    /// <summary>
    /// Pass-through for object-valued properties; false means the name is neither context nor
    /// command.
    /// </summary>
    public bool DeserializeRequest(ref RequestData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator? validator)
    {
      return DeserializeObject(ref existingValue, propertyName, reader, serializer, ref validator);
    }
    /// <summary>
    /// Pass-through for numbers; only the name id is accepted.
    /// </summary>
    public bool DeserializeConvertible(ref RequestData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
      return DeserializeNumber(ref existingValue, propertyName, value, ref validator);
    }

    /// <summary>
    /// ResponseDataJsonConverter gets its request converter through this wrapper.
    /// </summary>
    public static Slow<RequestDataJsonConverter> SlowConverter { get; } = new Slow<RequestDataJsonConverter>(static () => Converter);
  }
}
