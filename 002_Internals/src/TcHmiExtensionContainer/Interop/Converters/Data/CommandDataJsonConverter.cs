/*
 * Reads and writes CommandData as a JSON object. type and method are always written as plain
 * properties, while arguments (a dictionary of TypedValueData) and returnValue are written only
 * when they are present. All nested TypedValueData values come from one
 * TypedValueDataJsonConverter held in an ISlow wrapper: it is used directly for returnValue and
 * wrapped in a dictionary converter for arguments. On reading, string properties arrive in
 * DeserializeString and object properties in DeserializeObject. Each fills the value passed by ref
 * and returns false for a name it does not handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Json.Newtonsoft.Extensions;
using Internals.Synchronization;
using Newtonsoft.Json;
using TcHmiExtensionContainer.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Converters.Data
{
  internal sealed class CommandDataJsonConverter : ConstrainedDirectJsonConverter<CommandData>
  {
    /// <summary>
    /// Binds the generic dictionary converter to TypedValueData so it can be stored in a typed
    /// field; it adds no behaviour of its own.
    /// </summary>
    private sealed class TypedValueDataDictionaryJsonConverter : DirectDictionaryJsonConverter<TypedValueData>
    {
      /// <summary>
      /// The parameter is an ISlow of the base converter type, yet the outer constructor passes an
      /// ISlow&lt;TypedValueDataJsonConverter&gt;; this compiles only because ISlow is covariant in
      /// its type parameter.
      /// </summary>
      public TypedValueDataDictionaryJsonConverter(ISlow<DirectJsonConverter<TypedValueData>> converter) : base(converter)
      {
      }
    }

    /// <summary>
    /// One wrapper feeds both paths: it is read through TypedValueDataConverter for returnValue and
    /// handed to the dictionary converter for arguments.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<TypedValueDataJsonConverter> _slowTypedValueDataConverter;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TypedValueDataDictionaryJsonConverter _typedValueDataDictionaryConverter;

    /// <summary>
    /// Reads the wrapper's Value on every access; this class keeps no copy of the result.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TypedValueDataJsonConverter TypedValueDataConverter => _slowTypedValueDataConverter.Value;

    /// <summary>
    /// A new set is built on each read, and it names only type and method; arguments and
    /// returnValue are not listed.
    /// </summary>
    protected override HashSet<string> PropertyNames => new HashSet<string>()
    {
      nameof(CommandData.type),
      nameof(CommandData.method),
    };

    /// <summary>
    /// Each get builds a separate instance; SlowConverter at the end of the class wraps this
    /// getter.
    /// </summary>
    public static CommandDataJsonConverter Converter
    {
      get => new CommandDataJsonConverter(TypedValueDataJsonConverter.SlowConverter);
    }

    [SuppressMessage("Style", "IDE0060")]
    private CommandDataJsonConverter(ISlow<TypedValueDataJsonConverter> slowTypedValueDataConverter) : base(JsonType.Object)
    {
      // A null wrapper is rejected here, before the dictionary converter below receives the same
      // wrapper.
      _slowTypedValueDataConverter = slowTypedValueDataConverter ?? throw new ArgumentNullException(nameof(slowTypedValueDataConverter));
      _typedValueDataDictionaryConverter = new TypedValueDataDictionaryJsonConverter(slowTypedValueDataConverter);
    }

    [SuppressMessage("Minor Code Smell", "S1751", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S1172", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S3776", Justification = "Remove this and the serializer parameter, properties cannot be created directly.")]
    protected override void Serialize(JsonWriter writer, CommandData value, JsonSerializer serializer)
    {
      writer.Write(nameof(value.type), value.type);
      writer.Write(nameof(value.method), value.method);
      // A null dictionary leaves the property out altogether instead of writing a JSON null.
      if (value.arguments is not null)
      {
        writer.WritePropertyName(nameof(value.arguments));
        _typedValueDataDictionaryConverter.WriteJson(writer, value.arguments, serializer);
      }
      // returnValue is nullable, so without a value the property is skipped; on reading, an absent
      // property leaves existingValue.returnValue as it was.
      if (value.returnValue.HasValue)
      {
        writer.WritePropertyName(nameof(value.returnValue));
        TypedValueDataConverter.WriteJson(writer, value.returnValue.Value, serializer);
      }
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeObject(ref CommandData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(CommandData.arguments):
          // The dictionary converter consumes the whole nested object at the reader's position,
          // reading one TypedValueData per key.
          existingValue.arguments = _typedValueDataDictionaryConverter.ReadJson(reader, serializer);
          break;
        case nameof(CommandData.returnValue):
          existingValue.returnValue = TypedValueDataConverter.ReadJson(reader, serializer);
          break;
        // Any other object-valued name returns false, so the caller decides what happens to it.
        default:
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeString(ref CommandData existingValue, string propertyName, string value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(CommandData.type):
          existingValue.type = value;
          break;
        case nameof(CommandData.method):
          existingValue.method = value;
          break;
        default:
          return false;
      }
      return true;
    }
    /// <summary>
    /// Wraps a factory that calls Converter; when the factory runs is left to Slow.
    /// </summary>
    public static Slow<CommandDataJsonConverter> SlowConverter { get; } = new Slow<CommandDataJsonConverter>(static () => Converter);
  }
}
