/*
 * Reads and writes ResponseData as one flat JSON object: the fields of its request (id, context,
 * command) sit at top level beside an optional error object. Writing first calls
 * RequestDataJsonConverter.SerializeRequest, which emits properties only, into the object this
 * converter has open, and then writes error. Reading offers each object-valued property to the
 * request converter first and falls back to error only when it declines. Every number goes to the
 * request converter, which accepts only id.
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
  internal sealed class ResponseDataJsonConverter : ConstrainedDirectJsonConverter<ResponseData>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<RequestDataJsonConverter> _slowRequestDataConverter;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ISlow<ErrorDataJsonConverter> _slowErrorDataConverter;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RequestDataJsonConverter RequestDataConverter => _slowRequestDataConverter.Value;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ErrorDataJsonConverter ErrorDataConverter => _slowErrorDataConverter.Value;

    /// <summary>
    /// Reports the request's names, id and command; error is not listed.
    /// </summary>
    protected override HashSet<string> PropertyNames => RequestDataJsonConverter.PublicPropertyNames;
    public static ResponseDataJsonConverter Converter
    {
      get => new ResponseDataJsonConverter(RequestDataJsonConverter.SlowConverter, ErrorDataJsonConverter.SlowConverter);
    }

    [SuppressMessage("Style", "IDE0060")]
    private ResponseDataJsonConverter(ISlow<RequestDataJsonConverter> slowRequestDataConverter, ISlow<ErrorDataJsonConverter> slowErrorDataConverter) : base(JsonType.Object)
    {
      _slowRequestDataConverter = slowRequestDataConverter ?? throw new ArgumentNullException(nameof(slowRequestDataConverter));
      _slowErrorDataConverter = slowErrorDataConverter ?? throw new ArgumentNullException(nameof(slowErrorDataConverter));
    }

    [SuppressMessage("Minor Code Smell", "S1751", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S1172", Justification = "Overload method required.")]
    [SuppressMessage("Major Code Smell", "S3776", Justification = "Remove this and the serializer parameter, properties cannot be created directly.")]
    protected override void Serialize(JsonWriter writer, ResponseData value, JsonSerializer serializer)
    {
      // Writes id, context and command directly into this object, so a response reads as a request
      // with an extra error property.
      RequestDataConverter.SerializeRequest(writer, value.request, serializer);
      // A null error is omitted; on reading, its absence leaves existingValue.error as it was.
      if (value.error.HasValue)
      {
        writer.WritePropertyName(nameof(value.error));
        ErrorDataConverter.WriteJson(writer, value.error.Value, serializer);
      }
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeObject(ref ResponseData existingValue, string propertyName, JsonReader reader, JsonSerializer serializer, ref IDirectJsonValidator? validator)
    {
      // request is passed by ref as a field, so the request converter fills it inside this
      // response rather than a copy.
      if (!RequestDataConverter.DeserializeRequest(ref existingValue.request, propertyName, reader, serializer, ref validator))
      {
        // Reached only when the name is neither context nor command.
        switch (propertyName)
        {
          case nameof(ResponseData.error):
            existingValue.error = ErrorDataConverter.ReadJson(reader, serializer);
            break;
          default:
            // Any other object-valued name returns false.
            return false;
        }
      }
      return true;
    }

    [SuppressMessage("Minor Code Smell", "S1871", Justification = "Default case is never reached.")]
    protected override bool DeserializeNumber(ref ResponseData existingValue, string propertyName, IConvertible value, ref IDirectJsonValidator? validator)
    {
      // Every number is forwarded; any name other than id comes back false.
      return RequestDataConverter.DeserializeConvertible(ref existingValue.request, propertyName, value, ref validator);
    }
    /// <summary>
    /// Wraps a factory that calls Converter; when it runs is left to Slow.
    /// </summary>
    public static Slow<ResponseDataJsonConverter> SlowConverter { get; } = new Slow<ResponseDataJsonConverter>(static () => Converter);
  }
}
