using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PluginWebSocket;
using PluginWebSocket.Clients;
using PluginWebSocket.Servers.Protocols.Tcp;

namespace TcHmiExtensionContainer.Interop.Tests;

/// <summary>
/// The server's side for tests: a WebSocket server on 127.0.0.1 that starts
/// <c>dotnet &lt;dll&gt; &lt;arguments&gt; --endpoint=ws://127.0.0.1:&lt;port&gt;</c>, records each message it
/// receives, answers host calls (code 0 unless <see cref="Answer"/> changes the answer) and closes.
/// </summary>
public sealed class Peer : IAsyncDisposable
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>The dotnet host that runs the tests, which also runs the processes they start.</summary>
    public static readonly string Dotnet = System.IO.Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath! : "dotnet";

    public const string Context = """{"session":{"id":"s","user":"u","locale":"en","endpointInfo":0,"socketId":0},"requestType":0,"domain":"TestExt","hash":0,"subscriptionId":0}""";

    private readonly TcpSingleWebSocketServer _server = new(WebSocketProtocol.WebSocket, "127.0.0.1");
    private readonly List<JObject> _messages = new();
    private Process _process = null!;
    private WebSocketClient<WebSocket> _client = null!;
    private Task<string> _output = null!, _error = null!;

    /// <summary>Changes the answer (second argument) to a host call (first argument).</summary>
    public Action<JObject, JObject>? Answer { get; set; }

    public static async Task<Peer> StartAsync(string dll, string workingDirectory, params string[] arguments)
    {
        var peer = new Peer();
        var connected = new TaskCompletionSource<WebSocketClient<WebSocket>>(TaskCreationOptions.RunContinuationsAsynchronously);
        peer._server.ClientConnected += (_, e) => connected.TrySetResult(e.Client);
        await peer._server.StartAsync();

        var start = new ProcessStartInfo(Dotnet) { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments.Prepend(dll).Append($"--endpoint=ws://127.0.0.1:{peer._server.Configuration.Endpoint.Port}")) start.ArgumentList.Add(argument);
        peer._process = Process.Start(start)!;
        peer._error = peer._process.StandardError.ReadToEndAsync();
        peer._output = peer._process.StandardOutput.ReadToEndAsync();

        peer._client = await connected.Task.WaitAsync(Wait);
        peer._client.MessageReceivedAsync += peer.ReceivedAsync;
        await peer._client.ReceiveDataAsync();
        return peer;
    }

    private async Task ReceivedAsync(object? sender, PluginWebSocket.Events.MessageReceivedEventArgs e)
    {
        var message = JObject.Parse(e.Data);
        lock (_messages) _messages.Add(message);
        if ((string?)message["command"]?["type"] != "Host") return;
        var answer = new JObject { ["id"] = message["id"], ["command"] = message["command"]!.DeepClone(), ["error"] = new JObject { ["code"] = 0 } };
        Answer?.Invoke(message, answer);
        await _client.SendDataAsync(answer.ToString());
    }

    /// <summary>The first message received that matches.</summary>
    public async Task<JObject> ReceiveAsync(Func<JObject, bool> match)
    {
        for (var watch = Stopwatch.StartNew(); watch.Elapsed < Wait; await Task.Delay(20))
            lock (_messages) if (_messages.FirstOrDefault(match) is { } message) return message;
        throw new TimeoutException("No matching message.");
    }

    /// <summary>Sends a request with an even id and returns the message that answers it.</summary>
    public async Task<JObject> RequestAsync(int id, string type, string method, string arguments = "{}")
    {
        await SendAsync(id, type, method, arguments);
        return await ReceiveAsync(message => (int?)message["id"] == id);
    }

    public Task SendAsync(int id, string type, string method, string arguments = "{}") =>
        _client.SendDataAsync($$$"""{"id":{{{id}}},"context":{{{Context}}},"command":{"type":"{{{type}}}","method":"{{{method}}}","arguments":{{{arguments}}}}}""");

    public Task<JObject> InitAsync() => RequestAsync(2, "Extension", "Init");

    /// <summary>Closes the connection and waits for the process: its exit code and output.</summary>
    public async Task<(int ExitCode, string Output)> CloseAsync()
    {
        await _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye").WaitAsync(Wait);
        await _process.WaitForExitAsync().WaitAsync(Wait);
        return (_process.ExitCode, await _output + await _error);
    }

    public async ValueTask DisposeAsync()
    {
        if (!_process.HasExited) _process.Kill(true);
        await _server.DisposeAsync();
    }
}
