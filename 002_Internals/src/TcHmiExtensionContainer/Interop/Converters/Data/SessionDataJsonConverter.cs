/*
 * Reads and writes SessionData as a flat JSON object with three strings, id, user and locale, and
 * two numbers, endpointInfo and socketId. It uses no nested converters and is reached from
 * ContextDataJsonConverter through SlowConverter. Serialize writes all five properties every time
 * and writes an empty string for any null string, so null and empty values look the same after a
 * round trip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using Newtonsoft.Json;
using TcHmiExtensionContainer.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Converters.Data
{
  internal sealed class SessionDataJsonConverter : ConstrainedDirectJsonConverter<SessionData>
  {
    /// <summary>
    /// Lists all five written properties; a new set is built on each access.
    /// </summary>
    protected override HashSet<string> PropertyNames => new HashSet<string>()
    {
      nameof(SessionData.id),
      nameof(SessionData.user),
      nameof(SessionData.locale),
      nameof(SessionData.endpointInfo),
      nameof(SessionData.socketId),
    };

    public static SessionDataJsonConverter Converter
    {
      get => new SessionDataJsonConverter();
    }

    /// <summary>
    /// The constructor is private, so instances come only from Converter.
    /// </summary>
    [SuppressMessage("Style", "IDE0060")]
    private SessionDataJsonConverter() : base(JsonType.Object)
    {
    }

    [SuppressMessage("Minor Code Smell", "S1751", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S1172", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S3776", Justification = "Remove this and the serializer parameter, properties cannot be created directly.")]
    protected override void Serialize(JsonWriter writer, SessionData value, JsonSerializer serializer)
    {
      writer.Write(nameof(value.id), value.id ?? string.Empty);
      writer.Write(nameof(value.user), value.user ?? string.Empty);
      writer.Write(nameof(value.locale), value.locale ?? string.Empty);
      writer.Write(nameof(value.endpointInfo), value.endpointInfo);
      writer.Write(nameof(value.socketId), value.socketId);
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeNumber(ref SessionData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(SessionData.endpointInfo):
          // endpointInfo is signed and socketId unsigned, so -1 is accepted for endpointInfo but
          // throws OverflowException for socketId.
          existingValue.endpointInfo = Convert.ToInt32(value);
          break;
        case nameof(SessionData.socketId):
          existingValue.socketId = Convert.ToUInt32(value);
          break;
        default:
          // Any numeric name other than endpointInfo and socketId returns false and is left to the
          // caller.
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeString(ref SessionData existingValue, string propertyName, string value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(SessionData.id):
          existingValue.id = value;
          break;
        case nameof(SessionData.user):
          existingValue.user = value;
          break;
        case nameof(SessionData.locale):
          existingValue.locale = value;
          break;
        // Any string name other than id, user and locale returns false.
        default:
          return false;
      }
      return true;
    }
    /// <summary>
    /// ContextDataJsonConverter.Converter passes this wrapper in.
    /// </summary>
    public static Slow<SessionDataJsonConverter> SlowConverter { get; } = new Slow<SessionDataJsonConverter>(static () => Converter);
  }
}
