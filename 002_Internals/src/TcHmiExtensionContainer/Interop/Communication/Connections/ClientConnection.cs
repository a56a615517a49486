/*
 * Carries JSON messages for a WebSocket client connection. The constructor builds one serializer
 * and a chain of converters: typed values feed commands, commands feed requests, and requests feed
 * responses. It can also validate against a JSON schema on receive, on send, or both. GetResponse
 * and HandleResponseAsync override the base connection: the first parses a text message into a
 * ClientResponse, and the second passes it to RequestReceivedAsync subscribers. Outgoing requests
 * and responses are built by the CreateRequest and CreateResponse overloads. Each receives
 * SerializeRequestOrResponse as a delegate and takes its id from GenerateId unless one is
 * supplied.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TcHmiExtensionContainer.Interop.Communication.Data;
using TcHmiExtensionContainer.Interop.Communication.Data.Converters;
using TcHmiExtensionContainer.Interop.Communication.Events;
using TcHmiExtensionContainer.Interop.Communication.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Events.Extensions;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using PluginWebSocket.Clients;
using PluginWebSocket.Communication.Connections;
using System.Net.WebSockets;

namespace TcHmiExtensionContainer.Interop.Communication.Connections
{
    public sealed partial class ClientConnection : Connection<ClientResponse, uint, WebSocketClient<ClientWebSocket>>
    {
        /// <summary>
        /// With _atomicId starting at -1, ids run 1, 3, 5 and so on, so generated ids are always
        /// odd.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int IncrementId = 2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JsonSerializerSettings _settings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TcHmiJsonSerializer _jsonSerializer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JSchema _jsonSchema;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JsonSchemaValidationModes _jsonSchemaValidation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly RequestDataJsonConverter _requestDataConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ResponseDataJsonConverter _responseDataConverter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _bufferSize;

        public event Func<object, RequestReceivedEventArgs, Task> RequestReceivedAsync;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _atomicId = -1;

        /// <summary>
        /// The settings are required and shape both the serializer and the readers and writers
        /// built per message.
        /// </summary>
        public ClientConnection(WebSocketClient<ClientWebSocket> client, bool useInt64String, JsonSerializerSettings settings, string jsonSchema, JsonSchemaValidationModes jsonSchemaValidation, IClientJsonSerializer clientSerializer, Converter<Type, string> typeConverter, int bufferSize)
            : base(client, ConnectionTypes.Client)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            _jsonSerializer = TcHmiJsonSerializer.Create(_settings);
            _jsonSerializer.DurationParseHandling = DurationParseHandling.TimeSpan;

            // Only when useInt64String is false is Int64ParseHandling set to None. Otherwise the
            // serializer keeps its own default.
            if (!useInt64String)
            {
                _jsonSerializer.Int64ParseHandling = Int64ParseHandling.None;
            }

            _jsonSchema = jsonSchema is null ? null : JSchema.Parse(jsonSchema);
            // A missing schema is accepted only with the None mode. A schema given together with
            // the None mode is parsed but never used.
            _jsonSchemaValidation = _jsonSchema is null && jsonSchemaValidation != JsonSchemaValidationModes.None
                    ? throw new ArgumentException("Cannot validate messages against a JSON schema if the JSON schema is null.", nameof(jsonSchemaValidation))
                    : jsonSchemaValidation;

            TypedValueDataJsonConverter typedValueConverter = new TypedValueDataJsonConverter(clientSerializer, typeConverter);
            CommandDataJsonConverter commandConverter = new CommandDataJsonConverter(typedValueConverter);

            _requestDataConverter = new RequestDataJsonConverter(ContextDataJsonConverter.Converter, commandConverter);
            _responseDataConverter = new ResponseDataJsonConverter(_requestDataConverter, ErrorDataJsonConverter.Converter);
            _bufferSize = bufferSize;
        }

        private ResponseData DeserializeResponse(string message)
        {
            // A null or empty message throws before any parsing.
            message.ThrowIfNullOrEmpty(nameof(message));

            using (StringReader stringReader = new StringReader(message))
            using (JsonTextReader jsonReader = new JsonTextReader(stringReader))
            {
                // The reader is built directly rather than through a serializer, so the relevant
                // settings are copied onto it by hand to keep parsing consistent with _settings.
                jsonReader.FloatParseHandling = _settings.FloatParseHandling;
                jsonReader.DateParseHandling = _settings.DateParseHandling;
                jsonReader.DateTimeZoneHandling = _settings.DateTimeZoneHandling;
                jsonReader.DateFormatString = _settings.DateFormatString;
                jsonReader.Culture = _settings.Culture;

                if (_jsonSchemaValidation.HasFlag(JsonSchemaValidationModes.Receive))
                {
                    using (JSchemaValidatingReader validatingReader = new JSchemaValidatingReader(jsonReader))
                    {
                        validatingReader.Schema = _jsonSchema;
                        // The handler throws on the first violation, so an invalid message aborts
                        // deserialization instead of being reported and read anyway.
                        validatingReader.ValidationEventHandler += SchemaValidationError;
                        return _responseDataConverter.ReadJsonGeneric(validatingReader, _jsonSerializer);
                    }
                }
                else
                {
                    return _responseDataConverter.ReadJsonGeneric(jsonReader, _jsonSerializer);
                }
            }
        }

        private string SerializeRequestOrResponse<T>(T data)
        {
            // The builder is sized to the configured buffer size to limit regrowth for typical
            // messages.
            StringBuilder stringBuilder = new StringBuilder(capacity: _bufferSize);

            using (StringWriter stringWriter = new StringWriter(stringBuilder))
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    jsonWriter.StringEscapeHandling = _settings.StringEscapeHandling;
                    jsonWriter.FloatFormatHandling = _settings.FloatFormatHandling;
                    jsonWriter.DateTimeZoneHandling = _settings.DateTimeZoneHandling;
                    jsonWriter.DateFormatHandling = _settings.DateFormatHandling;
                    jsonWriter.Formatting = _settings.Formatting;
                    jsonWriter.DateFormatString = _settings.DateFormatString;
                    jsonWriter.Culture = _settings.Culture;

                    // Send validation mirrors receive validation, and a schema violation raises
                    // the same exception from inside serialization.
                    if (_jsonSchemaValidation.HasFlag(JsonSchemaValidationModes.Send))
                    {
                        using (JSchemaValidatingWriter validatingWriter = new JSchemaValidatingWriter(jsonWriter))
                        {
                            validatingWriter.Schema = _jsonSchema;
                            validatingWriter.ValidationEventHandler += SchemaValidationError;
                            SerializeRequestOrResponse(data, validatingWriter);
                        }
                    }
                    else
                    {
                        SerializeRequestOrResponse(data, jsonWriter);
                    }
                }

                // The JSON writer is disposed before the text is read, which completes and flushes
                // its output into the builder.
                return stringWriter.ToString();
            }
        }

        private void SchemaValidationError(object sender, SchemaValidationEventArgs e)
        {
            // Turns a schema validation event into an exception, so validation fails hard rather
            // than being logged.
            throw new JSchemaValidationException(e.Message, innerException: null, e.ValidationError);
        }

        private uint GenerateId()
        {
            // Interlocked.Add returns the new value, so concurrent callers get distinct ids. After
            // int.MaxValue, which is odd, the value wraps to -2147483647, and the cast gives
            // 2147483649, so ids stay odd.
            return (uint)Interlocked.Add(ref _atomicId, IncrementId);
        }

        protected override ClientResponse GetResponse(string message)
        {
            ResponseData responseData = DeserializeResponse(message);
            return new ClientResponse(SerializeRequestOrResponse, responseData);
        }

        protected override Task HandleResponseAsync(ClientResponse response)
        {
            // A null response completes immediately and raises no event. Otherwise the event is
            // raised with this connection as sender.
            return response is null
                    ? Task.CompletedTask
                    : RequestReceivedAsync.InvokeAsync(this, new RequestReceivedEventArgs(response));
        }

        private ClientRequest CreateRequest(uint id, ClientCommand command, ClientContext context, bool responseRequired, TimeSpan timeout)
        {
            return new ClientRequest(SerializeRequestOrResponse, id, command, context, responseRequired, timeout);
        }

        /// <summary>
        /// With a caller-supplied id, the request asks for no response and has no timeout.
        /// </summary>
        public ClientRequest CreateRequest(uint id, ClientCommand command, ClientContext context)
        {
            return CreateRequest(id, command, context, responseRequired: false, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Uses a generated id, but like the overload above it asks for no response.
        /// </summary>
        public ClientRequest CreateRequest(ClientCommand command, ClientContext context)
        {
            uint id = GenerateId();
            return CreateRequest(id, command, context);
        }

        /// <summary>
        /// Supplying a timeout is what marks a request as needing a response.
        /// </summary>
        public ClientRequest CreateRequest(ClientCommand command, ClientContext context, TimeSpan timeout)
        {
            uint id = GenerateId();
            return CreateRequest(id, command, context, responseRequired: true, timeout);
        }

        public ClientResponse CreateResponse(ClientRequest request, ClientError error, bool removeArguments = false)
        {
            return new ClientResponse(SerializeRequestOrResponse, request, error, removeArguments);
        }

        /// <summary>
        /// A standalone error response gets a fresh generated id, because there is no request to
        /// take one from.
        /// </summary>
        public ClientResponse CreateResponse(ClientError error)
        {
            uint id = GenerateId();
            return new ClientResponse(SerializeRequestOrResponse, id, error);
        }
    }
}
