/*
 * Implements the extension host interfaces on top of a ClientConnection over the given WebSocket
 * client. Each host member becomes a "Host" command request; the answer is turned back into an
 * ErrorValue, a result, or updated ref arguments, and the synchronous members block on their async
 * counterparts. In the other direction, RequestReceivedAsync answers server requests: the Init
 * call goes to the proxy with this host, the request context and the settings, and listener calls
 * go to handlers looked up by the IDs handed out at registration. Types are named on the wire
 * through ConvertType, which uses the reversed type mappings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Internals.Coding.Casing;
using Internals.Json.Newtonsoft.Converters;

using PluginWebSocket.Clients;
using PluginWebSocket.Events;

using TcHmiExtensionContainer.Interop.Communication;
using TcHmiExtensionContainer.Interop.Communication.Connections;
using TcHmiExtensionContainer.Interop.Communication.Events;
using TcHmiExtensionContainer.Interop.Communication.Json;
using TcHmiExtensionContainer.Interop.Converters;
using TcHmiExtensionContainer.Interop.Proxy;

using TcHmiSrv.Core;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Listeners;
using TcHmiSrv.Core.Tools.Json.Extensions;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct;

namespace TcHmiExtensionContainer.Interop
{
    /// <summary>
    /// The host of a remote server extension: sends each host call to the server as a request over
    /// a <see cref="ClientConnection"/> and returns the answer, and answers the server's requests
    /// (Init and the calls of registered listeners). The README's wire protocol section lists the
    /// names used.
    /// </summary>
    internal sealed class TcHmiSrvExtHost : ITcHmiSrvExtMultiHost, ITcHmiSrvExtHost, IDisposable
    {
        #region Constants

        /// <summary>
        /// The command type of host calls sent to the server; the method is the host member's name.
        /// </summary>
        public const string CommandTypeHost = "Host";

        /// <summary>
        /// The command type of the server's call of an extension method (Init).
        /// </summary>
        public const string CommandTypeExtension = "Extension";

        /// <summary>
        /// The command type of the server's call of a registered listener; the method is the
        /// listener's event name.
        /// </summary>
        public const string CommandTypeListener = "Listener";

        /// <summary>
        /// Wire name of the listener ID. RegisterListenerCoreAsync sends it,
        /// UnregisterListenerAsync sends it, and CallListenerAsync reads it. It equals
        /// nameof(handler) as used in those calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ArgumentNameHandler = "handler";

        /// <summary>
        /// Carries handler.Type when a listener is registered.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ArgumentNameType = "type";

        /// <summary>
        /// Types in exactly this namespace go by their short name on the wire. The namespace also
        /// maps to the assembly of Value unless an assembly mapping already names it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string DefaultNamespace = "TcHmiSrv.Core";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Direct converters for the core types, handed to every ClientJsonSerializer this class
        /// creates. ResultPair uses its plain Converter; the others use AdvancedConverter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IReadOnlyDictionary<Type, IDirectJsonConverter> s_converters = new Dictionary<Type, IDirectJsonConverter>()
        {
            { typeof(Value), DirectValueJsonConverter.AdvancedConverter },
            { typeof(Alarm), DirectAlarmJsonConverter.AdvancedConverter },
            { typeof(Command), DirectCommandJsonConverter.AdvancedConverter },
            { typeof(CommandGroup), DirectCommandGroupJsonConverter.AdvancedConverter },
            { typeof(Event), DirectEventJsonConverter.AdvancedConverter },
            { typeof(Message), DirectMessageJsonConverter.AdvancedConverter },
            { typeof(ResultPair), DirectResultPairJsonConverter.Converter },
        };

        /// <summary>
        /// Used only when the server calls Init.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ServerExtensionProxy _proxy;

        /// <summary>
        /// Parsed once in the constructor and passed to Init as the extension's settings.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Value _settings;

        /// <summary>
        /// Type mappings reversed, from .NET full name to wire name. For example,
        /// "int=System.Int32" becomes {"System.Int32": "int"}. Two wire names for the same .NET
        /// type make ToDictionary throw in the constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<string, string> _typeNames;

        /// <summary>
        /// Owns the client: disposing this connection disposes it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ClientConnection _connection;

        /// <summary>
        /// Maps listener IDs to handlers. Register and unregister calls write it, and server
        /// listener calls read it through CallListenerAsync.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<uint, IListener> _listeners = new ConcurrentDictionary<uint, IListener>();

        /// <summary>
        /// Last ID handed out. It is incremented atomically before use, so the first listener gets
        /// 1 and 0 is never assigned until the counter wraps.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _listenerId;

        #endregion Fields

        /// <summary>
        /// The runtime configuration (JSON) becomes the extension's settings; type mappings map wire
        /// type names to .NET type names and assembly mappings map namespaces to assemblies (the
        /// namespace of the API maps to its assembly unless given).
        /// </summary>
        public TcHmiSrvExtHost(ServerExtensionProxy proxy, string runtimeConfiguration, IReadOnlyDictionary<string, string> typeMappings, IReadOnlyDictionary<string, string> assemblyMappings, string jsonSchema, JsonSchemaValidationModes jsonSchemaValidation, int requestTimeout, WebSocketClient client)
        {
            _proxy = proxy.ThrowIfNull();
            // A null or empty configuration gives an empty Value instead of a parse error.
            _settings = string.IsNullOrEmpty(runtimeConfiguration) ? new Value() : ValueExtensions.FromJson(runtimeConfiguration);
            _typeNames = (typeMappings ?? new Dictionary<string, string>()).ToDictionary(mapping => mapping.Value, mapping => mapping.Key);
            // The -1 that Program passes for a missing timeout gives
            // TimeSpan.FromMilliseconds(-1), the infinite timeout.
            RequestTimeout = TimeSpan.FromMilliseconds(requestTimeout);

            // The mappings are copied, so the TryAdd below never changes the caller's dictionary.
            var assemblies = new Dictionary<string, string>(assemblyMappings ?? new Dictionary<string, string>());
            // TryAdd keeps a mapping the caller gave for DefaultNamespace and adds the assembly of
            // Value only when none exists.
            assemblies.TryAdd(DefaultNamespace, typeof(Value).Assembly.GetName().Name);

            // Receives the type mappings as given, which may be null, while _typeNames always
            // holds a dictionary.
            var serializer = new ClientJsonSerializer(s_converters, typeMappings, assemblies);
            _connection = new ClientConnection(client, false, TcHmiJsonSerializer.DefaultSettingsWithAdvancedConverters, jsonSchema, jsonSchemaValidation, serializer, ConvertType, TcHmiJsonSerializer.DefaultCapacity);
            // From here on, server requests reach this instance. Dispose removes the handler
            // again.
            _connection.RequestReceivedAsync += RequestReceivedAsync;
            _connection.Error += ConnectionError;
        }

        #region Wire

        /// <summary>
        /// Core types go by their short name, others by their full name, unless a type mapping
        /// names them.
        /// </summary>
        private string ConvertType(Type type)
        {
            // Examples: with "int=System.Int32", System.Int32 becomes "int". Value in
            // TcHmiSrv.Core becomes "Value". A type in a sub-namespace of TcHmiSrv.Core keeps its
            // full name, because the namespace comparison is exact.
            return _typeNames.TryGetValue(type.FullName, out var name) ? name : type.Namespace == DefaultNamespace ? type.Name : type.FullName;
        }

        /// <summary>
        /// A null value gives a null ClientTypedValue, which CallAsync then drops from the command.
        /// </summary>
        private KeyValuePair<string, ClientTypedValue> Argument<T>(string name, T value)
        {
            // Interface-typed arguments (ILocalizable) go by the type of their value.
            return new KeyValuePair<string, ClientTypedValue>(name, value is null ? null : ClientTypedValue.Create(value, typeof(T).IsInterface ? value.GetType() : typeof(T), ConvertType));
        }

        /// <summary>
        /// Host calls without a context pass null and so send no context. A context without a
        /// session gets a default Session, so the wire session always exists. The enums go over the
        /// wire as their int values.
        /// </summary>
        private static ClientContext ToClientContext(Context context)
        {
            if (context is null)
                return null;

            var session = context.Session ?? new Session();
            return new ClientContext(new ClientSession(session.Id, session.User, session.Locale, (int)session.EndpointInfo, session.SocketId), (int)context.RequestType, context.Domain, context.Hash, context.SubscriptionId);
        }

        /// <summary>
        /// The inverse of ToClientContext, used for server requests and answered contexts. A
        /// missing wire context becomes a new, default Context, so Init and the listeners always
        /// receive one.
        /// </summary>
        private static Context ToContext(ClientContext context)
        {
            if (context is null)
                return new Context();

            var session = context.Session;
            return new Context()
            {
                Session = new Session() { Id = session.Id, User = session.User, Locale = session.Locale, EndpointInfo = (EndpointInfo)session.EndpointInfo, SocketId = session.SocketId },
                RequestType = (RequestType)context.RequestType,
                Domain = context.Domain,
                Hash = context.Hash,
                SubscriptionId = context.SubscriptionId
            };
        }

        /// <summary>
        /// Sends a host call and waits for the server's answer; arguments that are null are left
        /// out.
        /// </summary>
        private async Task<ClientResponse> CallAsync(Context context, string method, CancellationToken cancellationToken, params KeyValuePair<string, ClientTypedValue>[] arguments)
        {
            // The null filter runs before ToDictionary. The default pair that SendEventAsync
            // passes for a missing lifetime has a null key and would otherwise make ToDictionary
            // throw.
            var command = new ClientCommand(CommandTypeHost, method, arguments.Where(argument => argument.Value is not null).ToDictionary(argument => argument.Key, argument => argument.Value));
            // Every request gets the current RequestTimeout, so changing the property affects only
            // later calls.
            var response = await _connection.SendAsync(_connection.CreateRequest(command, ToClientContext(context), RequestTimeout), cancellationToken).ConfigureAwait(false);

            // A canceled call is withdrawn and has no answer.
            cancellationToken.ThrowIfCancellationRequested();
            // The answer is returned as is. Callers decide whether an error code is returned or
            // thrown.
            return response;
        }

        private Task<ClientResponse> CallAsync(Context context, string method, params KeyValuePair<string, ClientTypedValue>[] arguments)
        {
            return CallAsync(context, method, CancellationToken.None, arguments);
        }

        private static ErrorValue ToErrorValue(ClientResponse response)
        {
            // An answer without an error object counts as ClientError.NoError.
            return (ErrorValue)(response.Error?.Code ?? ClientError.NoError);
        }

        /// <summary>
        /// An error answer throws where the host member has no error value to return.
        /// </summary>
        private static T ToResult<T>(ClientResponse response, string argumentName = null)
        {
            // Unlike CallForErrorAsync, any code other than HMI_SUCCESS throws a TcHmiException.
            // Its message is the server's message, or the code's name when the server sent none.
            var error = ToErrorValue(response);
            if (error != ErrorValue.HMI_SUCCESS)
                throw new TcHmiException(response.Error.Message ?? error.ToString(), error);

            return ResultOf<T>(response, argumentName);
        }

        /// <summary>
        /// The return value, or the argument of the given name the server sends back.
        /// </summary>
        private static T ResultOf<T>(ClientResponse response, string argumentName = null)
        {
            var command = response.Command;
            // With no argument name, the result comes from the command's return value. Otherwise
            // it comes from the argument the server sent back under that name.
            var value = argumentName is null ? command?.ReturnValue : GetArgument(command, argumentName);
            // A missing value, or one of another type, yields default(T). For example, a missing
            // bool answer reads as false, and a missing Event as null.
            return value?.Value is T result ? result : default;
        }

        private static ClientTypedValue GetArgument(ClientCommand command, string name)
        {
            // The value is preset because the out argument must be assigned even when the
            // null-conditional chain skips TryGetValue. A null command or argument map yields
            // null.
            ClientTypedValue value = null;
            return command?.Arguments?.TryGetValue(name, out value) == true ? value : null;
        }

        private async Task<ErrorValue> CallForErrorAsync(Context context, string method, params KeyValuePair<string, ClientTypedValue>[] arguments)
        {
            // Error codes are returned, not thrown. Exceptions from sending or waiting still
            // propagate.
            return ToErrorValue(await CallAsync(context, method, arguments).ConfigureAwait(false));
        }

        private async Task<T> CallForResultAsync<T>(Context context, string method, CancellationToken cancellationToken, params KeyValuePair<string, ClientTypedValue>[] arguments)
        {
            return ToResult<T>(await CallAsync(context, method, cancellationToken, arguments).ConfigureAwait(false));
        }

        private Task<T> CallForResultAsync<T>(Context context, string method, params KeyValuePair<string, ClientTypedValue>[] arguments)
        {
            return CallForResultAsync<T>(context, method, CancellationToken.None, arguments);
        }

        private async Task<(ErrorValue, Event)> SendEventAsync(Context context, Event e, EventLifetime? lifetime)
        {
            // A null lifetime passes default instead of an argument, and CallAsync drops it, so
            // the server sees Send without lifetime.
            var response = await CallAsync(context, nameof(Send), Argument(nameof(e), e), lifetime is null ? default : Argument(nameof(lifetime), lifetime.Value)).ConfigureAwait(false);
            // If the server sends back no "e" argument, the caller keeps the event it sent.
            return (ToErrorValue(response), ResultOf<Event>(response, nameof(e)) ?? e);
        }

        private async Task<(ErrorValue, Context, T)> ExecuteAsync<T>(Context context, string argumentName, T commands)
        {
            var response = await CallAsync(context, nameof(Execute), Argument(argumentName, commands)).ConfigureAwait(false);
            var answered = response.Context;
            // The answered context replaces the caller's only when one was sent back. Likewise,
            // the commands are replaced only when the argument of the same name returns.
            return (ToErrorValue(response), answered is null ? context : ToContext(answered), ResultOf<T>(response, argumentName) ?? commands);
        }

        /// <summary>
        /// The listener gets the next ID, by which the server calls it.
        /// </summary>
        private async Task<ErrorValue> RegisterListenerCoreAsync(Context context, string domain, IListener handler, Value settings)
        {
            // A null handler throws before an ID is used.
            handler.ThrowIfNull(nameof(handler));

            // Cast of the atomically incremented counter, so concurrent registrations never share
            // an ID.
            var id = (uint)Interlocked.Increment(ref _listenerId);
            // Stored before the request, so the handler can already be found if the server calls
            // it before the registration answer arrives.
            _listeners[id] = handler;

            var result = await CallForErrorAsync(context, nameof(RegisterListener), Argument(nameof(domain), domain), Argument(nameof(handler), id), Argument(ArgumentNameType, handler.Type), Argument(nameof(settings), settings)).ConfigureAwait(false);
            // A refused registration is removed again, so a rejected ID never routes calls.
            if (result != ErrorValue.HMI_SUCCESS)
                _listeners.TryRemove(id, out _);

            return result;
        }

        private static T Wait<T>(Task<T> task)
        {
            // GetAwaiter().GetResult() rethrows the task's own exception, not an
            // AggregateException, and blocks the calling thread until the answer arrives.
            return task.GetAwaiter().GetResult();
        }

        #endregion Wire

        #region Server requests

        /// <summary>
        /// Answers a request of the server with its command, return value and written back
        /// arguments, or with the error it caused.
        /// </summary>
        private async Task RequestReceivedAsync(object sender, RequestReceivedEventArgs e)
        {
            var request = e.Request;
            ClientResponse response;

            try
            {
                // A request without a command throws here, and the catch below answers it with a
                // plain error response.
                var command = request.Command ?? throw new ArgumentException($"The request with ID '{request.Id}' does not contain a command.", nameof(e));
                // Converted once and shared by Init and the listener call.
                var context = ToContext(request.Context);

                switch (command.Type)
                {
                    // Of the extension calls, only Init is accepted. Any other method of type
                    // "Extension" falls through to the default case and is answered with
                    // NotSupportedException.
                    case CommandTypeExtension when command.Method == ServerExtensionProxy.MethodNameInitialize:
                        // Init receives this host, the request's context and the parsed settings,
                        // in that order.
                        var result = _proxy.InvokeMethod(command.Method, new object[] { this, context, _settings });
                        // The return value is typed by its runtime type, so ConvertType names, for
                        // example, an ErrorValue result.
                        command.ReturnValue = result is null ? null : ClientTypedValue.Create(result, result.GetType(), ConvertType);
                        break;
                    case CommandTypeListener:
                        // The listener writes its results into the command's arguments, which the
                        // response then carries.
                        await CallListenerAsync(command, context).ConfigureAwait(false);
                        break;
                    default:
                        throw new NotSupportedException($"The command '{command}' is not supported.");
                }

                // Answers under the request's own ID with the possibly updated command and the
                // original wire context. ClientError(default) marks success.
                response = _connection.CreateResponse(_connection.CreateRequest(request.Id, command, request.Context), new ClientError(default));
            }
            catch (Exception exception)
            {
                // Any failure, whether an unsupported command, a missing listener or an exception
                // from the extension, becomes an error answer, not an exception on the receive
                // path.
                var error = ClientError.Create(exception, null, null);
                // When the request has a command, the error is tied to that request and its
                // arguments are removed. Without one, a standalone error response is sent.
                response = request.Command is null ? _connection.CreateResponse(error) : _connection.CreateResponse(request, error, removeArguments: true);
            }

            try
            {
                // Sending is wrapped separately, so a failure to answer goes to ConnectionError
                // and does not escape the event handler.
                await _connection.SendAsync(response).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // E.g. an answer that breaks the JSON schema under Send: the server gets an error
                // instead, and receiving goes on.
                ConnectionError(this, new ErrorEventArgs(exception));
            }
        }

        /// <summary>
        /// Builds the listener's event args from the arguments named like their constructor's
        /// parameters, calls the listener and writes the event args' properties back into the
        /// arguments.
        /// </summary>
        private async Task CallListenerAsync(ClientCommand command, Context context)
        {
            // A missing handler argument gives Convert.ToUInt32(null) == 0. That ID is never
            // handed out, so the lookup below throws KeyNotFoundException.
            var id = Convert.ToUInt32(GetArgument(command, ArgumentNameHandler)?.Value);
            var listener = _listeners.GetValueOrDefault(id) ?? throw new KeyNotFoundException($"No listener is registered with the ID '{id}'.");

            // e.g. RequestListener and OnRequest give RequestListenerEventArgs.OnRequestEventArgs.
            var listenerType = listener.GetType();
            // Passing true makes a missing event args type throw instead of returning null.
            var eventArgsType = listenerType.Assembly.GetType($"{listenerType.Namespace}.{listenerType.Name}EventArgs.{command.Method}EventArgs", true);
            // Single throws unless the event args type has exactly one public constructor.
            var constructor = eventArgsType.GetConstructors().Single();
            // Parameters are filled by name. The context parameter gets the converted request
            // context, and any other parameter gets the argument of the same name, or null when it
            // is absent.
            var eventArgs = (EventArgs)constructor.Invoke(constructor.GetParameters()
                .Select(parameter => parameter.Name == ClientCommand.ParameterNameContext ? context : GetArgument(command, parameter.Name)?.Value)
                .ToArray());

            ((IExternalCaller<string>)listener).ExternalCall(command.Method, eventArgs);
            await ((IAsyncExternalCaller<string>)listener).ExternalCallAsync(command.Method, eventArgs).ConfigureAwait(false);

            // Each property goes back under its camel-cased name, for example "Value" becomes
            // "value". Null values are left out. Interface-typed properties are typed by their
            // runtime value, as in Argument.
            command.UpdateArguments(eventArgsType.GetProperties()
                .Select(property => (Name: CaseConverter.Convert(property.Name, CodeCase.CamelCase), Value: property.GetValue(eventArgs), property.PropertyType))
                .Where(property => property.Value is not null)
                .ToDictionary(property => property.Name, property => ClientTypedValue.Create(property.Value, property.PropertyType.IsInterface ? property.Value.GetType() : property.PropertyType, ConvertType)));
        }

        /// <summary>
        /// A message that cannot be read (e.g. one that breaks the JSON schema) is answered with
        /// an error under a new ID, since its own ID is unknown.
        /// </summary>
        private void ConnectionError(object? sender, ErrorEventArgs e)
        {
            // Answers only while connected. The send is not awaited, so the error event never
            // blocks the code that raised it.
            if (_connection.IsConnected)
                _ = _connection.SendAsync(_connection.CreateResponse(ClientError.Create(e.Exception, null, null)));
        }

        #endregion Server requests

        #region ITcHmiSrvExtAsyncHost

        /// <summary>
        /// Each synchronous member blocks on its async counterpart, so it holds the calling thread
        /// for the server round trip.
        /// </summary>
        public ErrorValue Send(Context context, Message message) => Wait(SendAsync(context, message));

        public Task<ErrorValue> SendAsync(Context context, Message message) => CallForErrorAsync(context, nameof(Send), Argument(nameof(message), message));

        /// <summary>
        /// The ref event is replaced by the one the server sends back, or kept when none is
        /// returned.
        /// </summary>
        public ErrorValue Send(Context context, ref Event e)
        {
            (var result, e) = Wait(SendAsync(context, e));
            return result;
        }

        public Task<(ErrorValue result, Event e)> SendAsync(Context context, Event e) => SendEventAsync(context, e, null);

        public ErrorValue Send(Context context, Message message, EventLifetime lifetime) => Wait(SendAsync(context, message, lifetime));

        public Task<ErrorValue> SendAsync(Context context, Message message, EventLifetime lifetime) => CallForErrorAsync(context, nameof(Send), Argument(nameof(message), message), Argument(nameof(lifetime), lifetime));

        public ErrorValue Send(Context context, ref Event e, EventLifetime lifetime)
        {
            (var result, e) = Wait(SendAsync(context, e, lifetime));
            return result;
        }

        public Task<(ErrorValue result, Event e)> SendAsync(Context context, Event e, EventLifetime lifetime) => SendEventAsync(context, e, lifetime);

        /// <summary>
        /// Both ref arguments are replaced by the answered values, and the error code is returned
        /// rather than thrown.
        /// </summary>
        public ErrorValue Execute(ref Context context, ref CommandGroup commands)
        {
            (var result, context, commands) = Wait(ExecuteAsync(context, commands));
            return result;
        }

        public Task<(ErrorValue result, Context context, CommandGroup commands)> ExecuteAsync(Context context, CommandGroup commands) => ExecuteAsync(context, nameof(commands), commands);

        public ErrorValue Execute(ref Context context, ref Command command)
        {
            (var result, context, command) = Wait(ExecuteAsync(context, command));
            return result;
        }

        public Task<(ErrorValue result, Context context, Command command)> ExecuteAsync(Context context, Command command) => ExecuteAsync(context, nameof(command), command);

        public string Localize(Context context, ILocalizable localizable) => Wait(LocalizeAsync(context, localizable));

        /// <summary>
        /// ILocalizable is an interface, so Argument types the value by its runtime type. An error
        /// code throws a TcHmiException, because the result is a string.
        /// </summary>
        public Task<string> LocalizeAsync(Context context, ILocalizable localizable) => CallForResultAsync<string>(context, nameof(Localize), Argument(nameof(localizable), localizable));

        public string TryLocalize(Context context, ILocalizable localizable) => Wait(TryLocalizeAsync(context, localizable));

        public Task<string> TryLocalizeAsync(Context context, ILocalizable localizable) => CallForResultAsync<string>(context, nameof(TryLocalize), Argument(nameof(localizable), localizable));

        public ErrorValue RegisterListener(Context context, IListener handler) => Wait(RegisterListenerAsync(context, handler));

        /// <summary>
        /// Every RegisterListener overload ends in RegisterListenerCoreAsync. A null domain or null
        /// settings are left out of the request.
        /// </summary>
        public Task<ErrorValue> RegisterListenerAsync(Context context, IListener handler) => RegisterListenerCoreAsync(context, null, handler, null);

        public ErrorValue RegisterListener(Context context, string domain, IListener handler) => Wait(RegisterListenerAsync(context, domain, handler));

        public Task<ErrorValue> RegisterListenerAsync(Context context, string domain, IListener handler) => RegisterListenerCoreAsync(context, domain, handler, null);

        public ErrorValue RegisterListener(Context context, IListener handler, Value settings) => Wait(RegisterListenerAsync(context, handler, settings));

        public Task<ErrorValue> RegisterListenerAsync(Context context, IListener handler, Value settings) => RegisterListenerCoreAsync(context, null, handler, settings);

        public ErrorValue RegisterListener(Context context, string domain, IListener handler, Value settings) => Wait(RegisterListenerAsync(context, domain, handler, settings));

        public Task<ErrorValue> RegisterListenerAsync(Context context, string domain, IListener handler, Value settings) => RegisterListenerCoreAsync(context, domain, handler, settings);

        public void UnregisterListener(Context context, IListener handler) => Wait(UnregisterListenerAsync(context, handler));

        public async Task UnregisterListenerAsync(Context context, IListener handler)
        {
            // Every ID registered for the same handler instance is removed, one server call per
            // ID. An unknown handler sends nothing.
            foreach (var listener in _listeners.Where(listener => listener.Value == handler))
            {
                _listeners.TryRemove(listener.Key, out _);
                // ToResult is used only to throw on an error code. The local entry is already gone
                // by then, and any later IDs of the same handler are not reached.
                ToResult<object>(await CallAsync(context, nameof(UnregisterListener), Argument(nameof(handler), listener.Key)).ConfigureAwait(false));
            }
        }

        public ErrorValue NotifyListener(Context context, AlarmChangeType type, Alarm alarm) => Wait(NotifyListenerAsync(context, type, alarm));

        public Task<ErrorValue> NotifyListenerAsync(Context context, AlarmChangeType type, Alarm alarm) => CallForErrorAsync(context, nameof(NotifyListener), Argument(nameof(type), type), Argument(nameof(alarm), alarm));

        public Value GetConfigValue(Context context, string path) => Wait(GetConfigValueAsync(context, path));

        /// <summary>
        /// An error code throws a TcHmiException. A successful answer without a Value return yields
        /// null.
        /// </summary>
        public Task<Value> GetConfigValueAsync(Context context, string path) => CallForResultAsync<Value>(context, nameof(GetConfigValue), Argument(nameof(path), path));

        public ErrorValue ReplaceConfigValue(Context context, string path, Value value) => Wait(ReplaceConfigValueAsync(context, path, value));

        /// <summary>
        /// Error codes of the config members are returned, not thrown.
        /// </summary>
        public Task<ErrorValue> ReplaceConfigValueAsync(Context context, string path, Value value) => CallForErrorAsync(context, nameof(ReplaceConfigValue), Argument(nameof(path), path), Argument(nameof(value), value));

        public ErrorValue RenameConfigValue(Context context, string oldPath, string newPath) => Wait(RenameConfigValueAsync(context, oldPath, newPath));

        public Task<ErrorValue> RenameConfigValueAsync(Context context, string oldPath, string newPath) => CallForErrorAsync(context, nameof(RenameConfigValue), Argument(nameof(oldPath), oldPath), Argument(nameof(newPath), newPath));

        public ErrorValue DeleteConfigValue(Context context, string path) => Wait(DeleteConfigValueAsync(context, path));

        public Task<ErrorValue> DeleteConfigValueAsync(Context context, string path) => CallForErrorAsync(context, nameof(DeleteConfigValue), Argument(nameof(path), path));

        public ErrorValue RemoveTemporaryEvent(Context context, Event e) => Wait(RemoveTemporaryEventAsync(context, e));

        public Task<ErrorValue> RemoveTemporaryEventAsync(Context context, Event e) => CallForErrorAsync(context, nameof(RemoveTemporaryEvent), Argument(nameof(e), e));

        public void ResetTemporaryEvents(Context context) => Wait(ResetTemporaryEventsAsync(context));

        /// <summary>
        /// The member returns no ErrorValue, so CallForResultAsync&lt;object&gt; is used to turn an
        /// error code into a TcHmiException.
        /// </summary>
        public Task ResetTemporaryEventsAsync(Context context) => CallForResultAsync<object>(context, nameof(ResetTemporaryEvents));

        public void SetFriendlyName(Context context, string name) => Wait(SetFriendlyNameAsync(context, name));

        public Task SetFriendlyNameAsync(Context context, string name) => CallForResultAsync<object>(context, nameof(SetFriendlyName), Argument(nameof(name), name));

        /// <summary>
        /// Non-generic counterpart of Wait&lt;T&gt; for calls without a result.
        /// </summary>
        private static void Wait(Task task) => task.GetAwaiter().GetResult();

        #endregion ITcHmiSrvExtAsyncHost

        #region ITcHmiSrvExtHost

        // The obsolete synchronous host, which TcHmiApplication.Host hands to TcHmiLogger; the
        // members that it shares with ITcHmiSrvExtAsyncHost are those above.

        ErrorValue ITcHmiSrvExtHost.Send(ref Context context, Message message) => Send(context, message);

        /// <summary>
        /// The obsolete signatures pass ref context, but Send never changes it. The event goes in
        /// by value, so an event sent back by the server stays local to this call.
        /// </summary>
        ErrorValue ITcHmiSrvExtHost.Send(ref Context context, Event e) => Send(context, ref e);

        ErrorValue ITcHmiSrvExtHost.Send(ref Context context, Message message, EventLifetime lifetime) => Send(context, message, lifetime);

        ErrorValue ITcHmiSrvExtHost.Send(ref Context context, Event e, EventLifetime lifetime) => Send(context, ref e, lifetime);

        /// <summary>
        /// The ref context receives the answered context. The replaced command group stays local,
        /// because the parameter is not ref.
        /// </summary>
        ErrorValue ITcHmiSrvExtHost.Execute(ref Context context, CommandGroup commands) => Execute(ref context, ref commands);

        ErrorValue ITcHmiSrvExtHost.Execute(ref Context context, Command command) => Execute(ref context, ref command);

        /// <summary>
        /// The obsolete member returns void, so the registration's error code is discarded.
        /// </summary>
        void ITcHmiSrvExtHost.RegisterListener(Context context, IListener handler) => RegisterListener(context, handler);

        void ITcHmiSrvExtHost.RegisterListener(Context context, IListener handler, Value settings) => RegisterListener(context, handler, settings);

        /// <summary>
        /// SetConfigValue has no wire name of its own and is sent as ReplaceConfigValue.
        /// </summary>
        ErrorValue ITcHmiSrvExtHost.SetConfigValue(Context context, string path, Value value) => ReplaceConfigValue(context, path, value);

        #endregion ITcHmiSrvExtHost

        #region ITcHmiSrvExtAsyncDebugHost

        /// <summary>
        /// Debug and timeout calls pass a null context, so their requests carry no context. Each
        /// read of the property is a blocking round trip.
        /// </summary>
        public bool DebugConfigurationEnabled => Wait(CallForResultAsync<bool>(null, nameof(DebugConfigurationEnabled)));

        public void EnableDebugConfiguration() => Wait(CallForResultAsync<object>(null, nameof(EnableDebugConfiguration)));

        /// <summary>
        /// The debugger attaches to this process, so the wait is local: it ends when a debugger
        /// is attached (true) or the token is canceled (false).
        /// </summary>
        public async Task<bool> WaitForDebuggerAsync(bool signalBreakpoint, CancellationToken cancellationToken)
        {
            // Polls every 100 ms. Cancellation is checked only between delays, so a cancel can
            // take up to 100 ms to be noticed.
            while (!Debugger.IsAttached)
            {
                if (cancellationToken.IsCancellationRequested)
                    return false;

                await Task.Delay(100).ConfigureAwait(false);
            }

            // Breaks only after a debugger is attached, so the break stops in the attached
            // debugger.
            if (signalBreakpoint)
                Debugger.Break();

            return true;
        }

        public bool WaitForDebugger(bool signalBreakpoint, CancellationToken cancellationToken) => Wait(WaitForDebuggerAsync(signalBreakpoint, cancellationToken));

        public Task<bool> WaitForDebuggerAsync(bool signalBreakpoint) => WaitForDebuggerAsync(signalBreakpoint, CancellationToken.None);

        public bool WaitForDebugger(bool signalBreakpoint) => WaitForDebugger(signalBreakpoint, CancellationToken.None);

        public Task<bool> WaitForDebuggerAsync(CancellationToken cancellationToken) => WaitForDebuggerAsync(false, cancellationToken);

        public bool WaitForDebugger(CancellationToken cancellationToken) => WaitForDebugger(false, cancellationToken);

        public Task<bool> WaitForDebuggerAsync() => WaitForDebuggerAsync(false);

        public bool WaitForDebugger() => WaitForDebugger(false);

        #endregion ITcHmiSrvExtAsyncDebugHost

        #region ITcHmiSrvExtAsyncTimeoutHost

        /// <summary>
        /// How long a host call waits for the server's answer.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// Each get and set is a blocking server round trip. A server error throws instead of
        /// returning an error code.
        /// </summary>
        public TimeSpan RemoteRequestTimeoutInterval
        {
            get => GetRemoteRequestTimeout();
            set => SetRemoteRequestTimeout(value);
        }

        /// <summary>
        /// The token reaches CallAsync. A cancel during the wait throws OperationCanceledException
        /// after the answer instead of returning a result.
        /// </summary>
        public Task<TimeSpan> GetRemoteRequestTimeoutAsync(CancellationToken cancellationToken) => CallForResultAsync<TimeSpan>(null, nameof(GetRemoteRequestTimeout), cancellationToken);

        public Task<TimeSpan> GetRemoteRequestTimeoutAsync() => GetRemoteRequestTimeoutAsync(CancellationToken.None);

        public TimeSpan GetRemoteRequestTimeout(CancellationToken cancellationToken) => Wait(GetRemoteRequestTimeoutAsync(cancellationToken));

        public TimeSpan GetRemoteRequestTimeout() => GetRemoteRequestTimeout(CancellationToken.None);

        /// <summary>
        /// Millisecond overloads convert to a TimeSpan and go through the TimeSpan overload, so all
        /// setters send the same "timeout" argument.
        /// </summary>
        public Task SetRemoteRequestTimeoutAsync(int millisecondsTimeout, CancellationToken cancellationToken) => SetRemoteRequestTimeoutAsync(TimeSpan.FromMilliseconds(millisecondsTimeout), cancellationToken);

        public Task SetRemoteRequestTimeoutAsync(int millisecondsTimeout) => SetRemoteRequestTimeoutAsync(millisecondsTimeout, CancellationToken.None);

        public void SetRemoteRequestTimeout(int millisecondsTimeout, CancellationToken cancellationToken) => Wait(SetRemoteRequestTimeoutAsync(millisecondsTimeout, cancellationToken));

        public void SetRemoteRequestTimeout(int millisecondsTimeout) => SetRemoteRequestTimeout(millisecondsTimeout, CancellationToken.None);

        /// <summary>
        /// CallForResultAsync&lt;object&gt; throws a TcHmiException on a server error code.
        /// </summary>
        public Task SetRemoteRequestTimeoutAsync(TimeSpan timeout, CancellationToken cancellationToken) => CallForResultAsync<object>(null, nameof(SetRemoteRequestTimeout), cancellationToken, Argument(nameof(timeout), timeout));

        public Task SetRemoteRequestTimeoutAsync(TimeSpan timeout) => SetRemoteRequestTimeoutAsync(timeout, CancellationToken.None);

        public void SetRemoteRequestTimeout(TimeSpan timeout, CancellationToken cancellationToken) => Wait(SetRemoteRequestTimeoutAsync(timeout, cancellationToken));

        public void SetRemoteRequestTimeout(TimeSpan timeout) => SetRemoteRequestTimeout(timeout, CancellationToken.None);

        #endregion ITcHmiSrvExtAsyncTimeoutHost

        #region ITcHmiSrvExtSteadyClockHost

        /// <summary>
        /// Read from the server on every access rather than from a local clock.
        /// </summary>
        public DateTime SteadyNow => Wait(CallForResultAsync<DateTime>(null, nameof(SteadyNow)));

        #endregion ITcHmiSrvExtSteadyClockHost

        /// <summary>
        /// Disposing the connection disposes the WebSocket client as well.
        /// </summary>
        public void Dispose()
        {
            // The handler is detached first, so no further server request reaches this host while
            // the connection is disposed.
            _connection.RequestReceivedAsync -= RequestReceivedAsync;
            _connection.Dispose();
        }
    }
}
