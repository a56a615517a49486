// A stand-in for the server that starts and talks to the extension container (see the README,
// "Running with the server stand-in").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PluginWebSocket;
using PluginWebSocket.Clients;
using PluginWebSocket.Communication;
using PluginWebSocket.Communication.Connections;
using PluginWebSocket.Servers.Protocols.Tcp;

using TcHmiSrv.Core;
using TcHmiSrv.Core.Extensions;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.Json.Extensions;

using ValueJson = TcHmiSrv.Core.Tools.Json.Extensions.ValueExtensions;

namespace Server
{
    /// <summary>
    /// A stand-in for the server that starts and talks to the extension container, following the
    /// README's wire protocol: <c>Server &lt;extension&gt; &lt;configuration JSON file&gt; [--key=value ...]</c>
    /// listens on 127.0.0.1, starts the container of the layout built beside it for the extension
    /// (further arguments are passed on), sends Init, then sends each line of standard input
    /// (<c>&lt;command&gt; [&lt;JSON write value&gt;]</c>) as a request to the extension's RequestListener
    /// and prints the reply. It answers the extension's host calls from the configuration and
    /// prints each message the extension sends; at the end of input it sends OnShutdown, closes
    /// the connection and prints the container's exit code.
    /// </summary>
    internal static class Program
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private static async Task<int> Main(string[] args)
        {
            var extension = Path.GetFullPath(args[0]);
            var domain = Path.GetFileNameWithoutExtension(extension);
            var host = new Host(ValueJson.FromJson(File.ReadAllText(args[1])));
            var context = JToken.Parse(new Context { Domain = domain, Session = new Session { Id = "stand-in", User = "stand-in", Locale = "en" } }.ToJson());

            await using var server = new TcpSingleWebSocketServer(WebSocketProtocol.WebSocket, "127.0.0.1");
            var connected = new TaskCompletionSource<WebSocketClient<WebSocket>>(TaskCreationOptions.RunContinuationsAsynchronously);
            server.ClientConnected += (_, e) => connected.TrySetResult(e.Client);
            await server.StartAsync();

            var layout = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(attribute => attribute.Key == "Layout").Value!;
            var start = new ProcessStartInfo(Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath! : "dotnet");
            foreach (var argument in new[] { Path.Combine(layout, "TcHmiExtensionContainer.dll"), $"--assembly-path={extension}", $"--endpoint=ws://127.0.0.1:{server.Configuration.Endpoint.Port}" }.Concat(args.Skip(2)))
                start.ArgumentList.Add(argument);
            using var container = Process.Start(start)!;

            await using var connection = new Connection(await connected.Task.WaitAsync(Timeout), host);
            await connection.StartAsync();

            var id = 0u;
            var init = await connection.RequestAsync(id += 2, context, "Extension", "Init", null);
            Console.WriteLine($"Init: {Error(init) ?? ((ErrorValue)(int)init["command"]!["returnValue"]!["value"]!).ToString()}");

            for (string? line; (line = Console.ReadLine()) is not null;)
            {
                var parts = line.Split(' ', 2);
                Value? writeValue;
                try
                {
                    writeValue = parts.Length > 1 ? ValueJson.FromJson(parts[1]) : null;
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"{parts[0]}: error {exception.Message}");
                    continue;
                }

                var command = new Command($"{domain}.{parts[0]}") { Mapping = parts[0], WriteValue = writeValue };
                Console.WriteLine($"{parts[0]}: {Reply(await connection.CallListenerAsync(id += 2, context, ListenerType.Request, "OnRequest", ("commands", "CommandGroup", new CommandGroup(new[] { command }).ToJson(false, true))))}");
            }

            await connection.CallListenerAsync(id += 2, context, ListenerType.Shutdown, "OnShutdown");
            await connection.DisconnectAsync(WebSocketCloseStatus.NormalClosure, "end of input");
            await container.WaitForExitAsync().WaitAsync(Timeout);
            Console.WriteLine($"Exit code: {container.ExitCode}");
            return 0;
        }

        /// <summary>
        /// The answer's error, if its code is not 0: the code and the message.
        /// </summary>
        private static string? Error(JObject response) => (int?)response["error"]?["code"] is int code && code != 0 ? $"error {code} {response["error"]!["message"]}" : null;

        /// <summary>
        /// The command's read value, or its error: the extension's result and result string.
        /// </summary>
        private static string Reply(JObject? response)
        {
            if (response is null)
                return "no listener";

            if (Error(response) is { } error)
                return error;

            var command = CommandGroupExtensions.FromJson(response["command"]!["arguments"]!["commands"]!["value"]!.ToString(), true).Single();
            return command.ExtensionResult != 0 || command.Result != ErrorValue.HMI_SUCCESS
                ? $"error {(command.ExtensionResult != 0 ? command.ExtensionResult : (uint)command.Result)} {command.ResultString}"
                : command.ReadValue?.ToJson() ?? "null";
        }
    }

    /// <summary>
    /// One message on the wire (README, "Wire protocol"): a request or an answer with its id.
    /// </summary>
    internal sealed class WireMessage(JObject json, bool responseRequired = false) : IRequest<uint, string>
    {
        public JObject Json => json;

        public uint Id => (uint)json["id"]!;

        public string Data => json.ToString(Formatting.None);

        public Exception? SendException => null;

        public bool ResponseRequired => responseRequired;

        public TimeSpan Timeout => Program.Timeout;

        public bool Retry => false;
    }

    /// <summary>
    /// The server's side of the connection: answers matched to the requests it sends (even ids),
    /// host calls of the container (odd ids) handed to the <see cref="Host"/>.
    /// </summary>
    internal sealed class Connection(WebSocketClient<WebSocket> client, Host host) : Connection<WireMessage, uint, WebSocketClient<WebSocket>>(client, ConnectionTypes.Client)
    {
        protected override WireMessage GetResponse(string message) => new(JObject.Load(new JsonTextReader(new StringReader(message)) { DateParseHandling = DateParseHandling.None }));

        protected override Task HandleResponseAsync(WireMessage request)
        {
            if ((string?)request.Json["command"]?["type"] == "Host")
                return SendAsync(new WireMessage(host.Answer(request.Json)));

            Console.WriteLine($"Unexpected: {request.Data}");
            return Task.CompletedTask;
        }

        public async Task<JObject> RequestAsync(uint id, JToken context, string type, string method, JObject? arguments)
        {
            var command = new JObject { ["type"] = type, ["method"] = method };
            if (arguments is not null)
                command["arguments"] = arguments;

            return (await SendAsync(new WireMessage(new JObject { ["id"] = id, ["context"] = context, ["command"] = command }, true))).Json;
        }

        /// <summary>
        /// Calls the listener the extension registered for <paramref name="type"/>, if any, with
        /// its id and the event's arguments (name, wire type, JSON).
        /// </summary>
        public async Task<JObject?> CallListenerAsync(uint id, JToken context, ListenerType type, string method, params (string Name, string Type, string Json)[] arguments)
        {
            if (host.Listeners.FirstOrDefault(listener => listener.Value == type) is not { Key: > 0 } listener)
                return null;

            var values = new JObject { ["handler"] = new JObject { ["type"] = "System.UInt32", ["value"] = listener.Key } };
            foreach (var argument in arguments)
                values[argument.Name] = new JObject { ["type"] = argument.Type, ["value"] = new JRaw(argument.Json) };

            return await RequestAsync(id, context, "Listener", method, values);
        }
    }

    /// <summary>
    /// Answers the host calls of the extension: the configuration is an in-memory Value read from
    /// a JSON file, paths into it are <c>a::b</c>; messages sent are printed; other calls are
    /// answered as not implemented.
    /// </summary>
    internal sealed class Host(Value configuration)
    {
        public Dictionary<uint, ListenerType> Listeners { get; } = new();

        public JObject Answer(JObject request)
        {
            var command = (JObject)request["command"]!.DeepClone();
            var arguments = command["arguments"] as JObject ?? new JObject();
            var error = new JObject { ["code"] = 0 };
            Value Argument(string name) => ValueJson.FromJson(arguments[name]!["value"]!.ToString(Formatting.None), true);
            string Path(string name) => (string)arguments[name]!["value"]!;

            try
            {
                switch ((string?)command["method"])
                {
                    case "RegisterListener":
                        Listeners[(uint)arguments["handler"]!["value"]!] = (ListenerType)(int)arguments["type"]!["value"]!;
                        break;
                    case "UnregisterListener":
                        Listeners.Remove((uint)arguments["handler"]!["value"]!);
                        break;
                    case "GetConfigValue":
                        command["returnValue"] = new JObject { ["type"] = "Value", ["value"] = new JRaw(configuration.ResolveBy(Path("path")).ToJson(false, true)) };
                        break;
                    case "ReplaceConfigValue":
                        Replace(Path("path"), Argument("value"));
                        break;
                    case "RenameConfigValue":
                        Replace(Path("newPath"), Delete(Path("oldPath")));
                        break;
                    case "DeleteConfigValue":
                        Delete(Path("path"));
                        break;
                    case "Send":
                        Console.WriteLine($"Send: {(arguments["message"] is { } message ? MessageExtensions.FromJson(message["value"]!.ToString(), true).ToJson() : EventExtensions.FromJson(arguments["e"]!["value"]!.ToString(), true).ToJson())}");
                        break;
                    default:
                        error = new JObject { ["code"] = (int)ErrorValue.HMI_E_NOT_IMPLEMENTED, ["message"] = $"Not served by the stand-in: {command["method"]}" };
                        break;
                }
            }
            catch (Exception exception)
            {
                error = new JObject { ["code"] = (int)ErrorValue.HMI_E_INVALID_PATH, ["message"] = exception.Message };
            }

            // The request's id and its context, if it has one.
            return new JObject(request) { ["command"] = command, ["error"] = error };
        }

        /// <summary>
        /// The map that holds the last element of the path, and that element's name.
        /// </summary>
        private (Value Parent, string Name) Locate(string path)
        {
            var elements = TcHmiApplication.SplitPath(path, StringSplitOptions.RemoveEmptyEntries);
            return (elements.Length > 1 ? configuration.ResolveBy(string.Join(TcHmiApplication.PathElementSeparator, elements[..^1])) : configuration, elements[^1]);
        }

        private void Replace(string path, Value value)
        {
            var (parent, name) = Locate(path);
            parent[name] = value;
        }

        private Value Delete(string path)
        {
            var (parent, name) = Locate(path);
            var value = parent.ResolveBy(name);
            parent.Remove(name);
            return value;
        }
    }
}
