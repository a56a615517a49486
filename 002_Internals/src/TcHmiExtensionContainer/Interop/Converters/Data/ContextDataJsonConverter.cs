/*
 * Reads and writes ContextData as a JSON object with five properties. The nested session object is
 * delegated to SessionDataJsonConverter; requestType, hash and subscriptionId are numbers and
 * domain is a string. Serialize always writes all five, and it writes an empty string when domain
 * is null. Reading is split by value kind: session arrives in DeserializeObject, the numbers in
 * DeserializeNumber and domain in DeserializeString. Each of these updates the value passed by ref
 * and returns false for a name it does not own.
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
  internal sealed class ContextDataJsonConverter : ConstrainedDirectJsonConverter<ContextData>
  {
    /// <summary>
    /// Checked for null in the constructor and resolved on each use through SessionDataConverter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<SessionDataJsonConverter> _slowSessionDataConverter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SessionDataJsonConverter SessionDataConverter => _slowSessionDataConverter.Value;

    /// <summary>
    /// Lists all five written properties; a new set is built on each access.
    /// </summary>
    protected override HashSet<string> PropertyNames => new HashSet<string>()
    {
      nameof(ContextData.session),
      nameof(ContextData.requestType),
      nameof(ContextData.domain),
      nameof(ContextData.hash),
      nameof(ContextData.subscriptionId),
    };

    public static ContextDataJsonConverter Converter
    {
      get => new ContextDataJsonConverter(SessionDataJsonConverter.SlowConverter);
    }

    [SuppressMessage("Style", "IDE0060")]
    private ContextDataJsonConverter(ISlow<SessionDataJsonConverter> slowSessionDataConverter) : base(JsonType.Object)
    {
      _slowSessionDataConverter = slowSessionDataConverter ?? throw new ArgumentNullException(nameof(slowSessionDataConverter));
    }

    [SuppressMessage("Minor Code Smell", "S1751", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S1172", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S3776", Justification = "Remove this and the serializer parameter, properties cannot be created directly.")]
    protected override void Serialize(JsonWriter writer, ContextData value, JsonSerializer serializer)
    {
      // session is not optional here: it is always written as a nested object through the session
      // converter.
      writer.WritePropertyName(nameof(value.session));
      SessionDataConverter.WriteJson(writer, value.session, serializer);
      writer.Write(nameof(value.requestType), value.requestType);
      // A null domain goes out as an empty string, so reading it back yields an empty string, not
      // null.
      writer.Write(nameof(value.domain), value.domain ?? string.Empty);
      writer.Write(nameof(value.hash), value.hash);
      writer.Write(nameof(value.subscriptionId), value.subscriptionId);
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeObject(ref ContextData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(ContextData.session):
          existingValue.session = SessionDataConverter.ReadJson(reader, serializer);
          break;
        default:
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeNumber(ref ContextData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(ContextData.requestType):
          // Convert.ToInt32 on an IConvertible throws OverflowException outside the Int32 range
          // and rounds a fractional value to the nearest even integer, e.g. 2.5 becomes 2 and 3.5
          // becomes 4.
          existingValue.requestType = Convert.ToInt32(value);
          break;
        case nameof(ContextData.hash):
          // hash and subscriptionId are unsigned, so a negative number such as -1 throws
          // OverflowException here instead of wrapping around.
          existingValue.hash = Convert.ToUInt32(value);
          break;
        case nameof(ContextData.subscriptionId):
          existingValue.subscriptionId = Convert.ToUInt32(value);
          break;
        default:
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeString(ref ContextData existingValue, string propertyName, string value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(ContextData.domain):
          existingValue.domain = value;
          break;
        // Any string-valued name other than domain returns false, even if the name is listed in
        // PropertyNames.
        default:
          return false;
      }
      return true;
    }
    /// <summary>
    /// RequestDataJsonConverter.Converter passes this wrapper in to reach the context converter.
    /// </summary>
    public static Slow<ContextDataJsonConverter> SlowConverter { get; } = new Slow<ContextDataJsonConverter>(static () => Converter);
  }
}
