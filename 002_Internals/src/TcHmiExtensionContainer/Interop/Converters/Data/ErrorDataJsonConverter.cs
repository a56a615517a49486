/*
 * Reads and writes ErrorData as a JSON object: a numeric code, an optional message, and an
 * optional errors array of further ErrorData. The array goes through a collection converter built
 * around this same instance, so nested errors at any depth are written and read by the same
 * methods. Only code is listed in PropertyNames, and message and errors are written only when they
 * are non-null.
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
  internal sealed class ErrorDataJsonConverter : ConstrainedDirectJsonConverter<ErrorData>
  {
    /// <summary>
    /// Binds the generic collection converter to ErrorData; the outer constructor supplies its
    /// element converter.
    /// </summary>
    private sealed class ErrorDataCollectionJsonConverter : DirectCollectionJsonConverter<ErrorData>
    {
      public ErrorDataCollectionJsonConverter(DirectJsonConverter<ErrorData> converter) : base(converter)
      {
      }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ErrorDataCollectionJsonConverter _errorDataCollectionConverter;

    /// <summary>
    /// Only code is named; message and errors are optional when writing and may be absent when
    /// reading.
    /// </summary>
    protected override HashSet<string> PropertyNames => new HashSet<string>()
    {
      nameof(ErrorData.code),
    };

    public static ErrorDataJsonConverter Converter
    {
      get => new ErrorDataJsonConverter();
    }

    [SuppressMessage("Style", "IDE0060")]
    private ErrorDataJsonConverter() : base(JsonType.Object)
    {
      // Passing this makes the outer instance the element converter, so each error inside errors
      // runs through Serialize again, recursing as deep as the data is nested.
      _errorDataCollectionConverter = new ErrorDataCollectionJsonConverter(this);
    }

    [SuppressMessage("Minor Code Smell", "S1751", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S1172", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S3776", Justification = "Remove this and the serializer parameter, properties cannot be created directly.")]
    protected override void Serialize(JsonWriter writer, ErrorData value, JsonSerializer serializer)
    {
      // code is always written, including when it is zero.
      writer.Write(nameof(value.code), value.code);
      if (value.message is not null)
      {
        writer.Write(nameof(value.message), value.message);
      }
      // A null list is omitted; a non-null list, even an empty one, is handed to the collection
      // converter.
      if (value.errors is not null)
      {
        writer.WritePropertyName(nameof(value.errors));
        _errorDataCollectionConverter.WriteJson(writer, value.errors, serializer);
      }
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeArray(ref ErrorData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(ErrorData.errors):
          // Reads the whole array, with each element going back through this converter's handlers.
          existingValue.errors = _errorDataCollectionConverter.ReadJson(reader, serializer);
          break;
        default:
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeNumber(ref ErrorData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(ErrorData.code):
          // Convert.ToInt32 throws OverflowException for a number outside the Int32 range, e.g.
          // 3000000000.
          existingValue.code = Convert.ToInt32(value);
          break;
        default:
          return false;
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeString(ref ErrorData existingValue, string propertyName, string value, ref IDirectJsonValidator? validator)
    {
      switch (propertyName)
      {
        case nameof(ErrorData.message):
          existingValue.message = value;
          break;
        default:
          return false;
      }
      return true;
    }
    /// <summary>
    /// ResponseDataJsonConverter gets its error converter through this wrapper.
    /// </summary>
    public static Slow<ErrorDataJsonConverter> SlowConverter { get; } = new Slow<ErrorDataJsonConverter>(static () => Converter);
  }
}
