/*
 * Compiles a small extension from C# source once per test run, starts the Interop in its own
 * dotnet process through Peer, and drives it over the WebSocket the way the server would. Every
 * test starts a fresh process and sends Init (id 2) before any listener request (id 4), because
 * Init is where the extension registers its listeners. It then checks the messages Peer recorded,
 * the answers it got back, or the process output that CloseAsync returns. Peer answers each host
 * call with code 0 unless a test sets Answer, which is how tests inject host results and errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json.Linq;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiExtensionContainer.Interop.Tests;

/// <summary>
/// Runs the Interop's Main as its own process against a <see cref="Peer"/> with an extension
/// compiled for the tests: Init reports what TcHmiApplication holds, a RequestListener answers
/// "Echo", "Config" (reads x, replaces y), "Timeout" (sets the remote request timeout) and "Send"
/// (sends a message), an EventLocalizationListener is registered, Dispose reports itself.
/// </summary>
public sealed class InteropTests
{
    /// <summary>
    /// Each command's Mapping picks a switch arm, and that arm's result becomes its ReadValue.
    /// ErrorValue results are cast to int. Any Mapping not listed, "Send" among them, falls to the
    /// last arm, which sends a "hello" message through the host. "Log" goes through TcHmiLogger
    /// rather than the host. Init's line and Dispose's "Disposed" go to standard output, where the
    /// tests look for them.
    /// </summary>
    private const string Source = """
        using System;
        using TcHmiSrv.Core;
        using TcHmiSrv.Core.General;
        using TcHmiSrv.Core.Listeners;
        using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;
        using TcHmiSrv.Core.Tools.Json.Extensions;
        using TcHmiSrv.Core.Tools.Management;
        namespace TestExt
        {
            public class TestExt : IServerExtension, IDisposable
            {
                private readonly RequestListener _listener = new RequestListener();
                private readonly EventLocalizationListener _localization = new EventLocalizationListener();
                public ErrorValue Init()
                {
                    Console.WriteLine($"Init {TcHmiApplication.AsyncHost is not null} {TcHmiApplication.Context.Domain} {TcHmiApplication.Settings.ToJson()} {TcHmiApplication.Path}");
                    _listener.OnRequest += OnRequest;
                    _localization.OnRequest += (sender, e) => { };
                    return ErrorValue.HMI_SUCCESS;
                }
                private void OnRequest(object sender, OnRequestEventArgs e)
                {
                    var host = TcHmiApplication.AsyncHost;
                    foreach (Command command in e.Commands)
                        command.ReadValue = command.Mapping switch
                        {
                            "Echo" => command.WriteValue,
                            "Config" => (int)host.ReplaceConfigValue(e.Context, "y", host.GetConfigValue(e.Context, "x")),
                            "Log" => (int)TcHmiLogger.Send(Severity.Info, "logged"),
                            "Timeout" => (TcHmiApplication.AsyncTimeoutHost.RemoteRequestTimeoutInterval = TimeSpan.FromSeconds(2.5)).TotalSeconds,
                            _ => (int)host.Send(e.Context, new Message(e.Context, Severity.Info, "hello")),
                        };
                }
                public void Dispose() => Console.WriteLine("Disposed");
            }
        }
        """;

    private static readonly string Interop = Path.Combine(AppContext.BaseDirectory, "TcHmiExtensionContainer.Interop.dll");

    /// <summary>
    /// Lazy, so the extension is compiled once and every test, the --raw one included, loads the
    /// same file.
    /// </summary>
    private static readonly Lazy<string> Extension = new(() =>
    {
        var directory = Directory.CreateTempSubdirectory("interop").FullName;
        var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
        // References are the framework's System.*.dll files, minus any whose path contains Native,
        // plus the core library and the assembly defining Value, which supplies the TcHmiSrv.Core
        // namespaces the source uses.
        var references = Directory.GetFiles(runtime, "System.*.dll").Where(f => !f.Contains("Native")).Append(typeof(object).Assembly.Location).Append(typeof(Value).Assembly.Location);
        var compilation = CSharpCompilation.Create("TestExt", [CSharpSyntaxTree.ParseText(Source)], references.Select(f => MetadataReference.CreateFromFile(f)), new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var path = Path.Combine(directory, "TestExt.dll");
        var result = compilation.Emit(path);
        // A failed compile fails the test with every diagnostic in the message.
        Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
        return path;
    });

    /// <summary>
    /// Every run points at the compiled extension with a request timeout of 10000. A test's own
    /// arguments come after these, and Peer appends --endpoint last.
    /// </summary>
    private static Task<Peer> StartAsync(params string[] arguments) =>
        Peer.StartAsync(Interop, AppContext.BaseDirectory, [$"--assembly-path={Extension.Value}", "--request-timeout=10000", .. arguments]);

    /// <summary>A request for the RequestListener registered by Init with the given commands.</summary>
    private static Task<JObject> RequestAsync(Peer peer, params Command[] commands) => peer.RequestAsync(4, "Listener", "OnRequest", Arguments(commands));

    /// <summary>
    /// Builds OnRequest's arguments: handler 1 addresses the RequestListener (the localization test
    /// uses handler 2), and the commands go in as a serialized CommandGroup. With $$$, single
    /// braces stay literal and only {{{ }}} interpolates.
    /// </summary>
    private static string Arguments(params Command[] commands) =>
        $$$"""{"handler":{"type":"System.UInt32","value":1},"commands":{"type":"CommandGroup","value":{{{new CommandGroup(commands).ToJson(false, true)}}}}}""";

    /// <summary>
    /// Every command is named TestExt.Command. Only Mapping selects the extension's behaviour, and
    /// writeValue matters only for Echo.
    /// </summary>
    private static Command Command(string mapping, Value? writeValue = null) => new("TestExt.Command") { Mapping = mapping, WriteValue = writeValue };

    /// <summary>
    /// The response echoes the command group with results filled in. The index follows the order in
    /// which the commands were sent, and readValue is itself a typed wrapper whose value holds the
    /// result.
    /// </summary>
    private static JToken ReadValue(JObject response, int index) => response["command"]!["arguments"]!["commands"]!["value"]!["commands"]![index]!["readValue"]!["value"]!;

    [Fact]
    public async Task Init_RunsTheExtensionsInitWithHostContextAndSettings()
    {
        await using var peer = await StartAsync("""--runtime-configuration={"a":1}""");

        var response = await peer.InitAsync();

        Assert.Equal(0, (int)response["error"]!["code"]!);
        // ReceiveAsync returns the earliest matching message, so the first listener Init registers
        // has to be the RequestListener.
        var register = await peer.ReceiveAsync(m => (string?)m["command"]?["method"] == "RegisterListener");
        Assert.Equal((int)ListenerType.Request, (int)register["command"]!["arguments"]!["type"]!["value"]!);
        // True means AsyncHost was set, and TestExt is the domain from Peer's request context; the
        // runtime configuration comes back as Settings. The path printed after it is not checked
        // here.
        Assert.Contains("""Init True TestExt {"a":1}""", (await peer.CloseAsync()).Output);
    }

    [Fact]
    public async Task Request_ReachesOnRequestAndTheResponseCarriesTheResults()
    {
        await using var peer = await StartAsync();
        await peer.InitAsync();

        var response = await RequestAsync(peer, Command("Echo", "ping"));

        Assert.Equal(0, (int)response["error"]!["code"]!);
        Assert.Equal("ping", (string)ReadValue(response, 0)!);
    }

    [Fact]
    public async Task HostCalls_ReachThePeerAndBringBackItsAnswers_AnErrorAsErrorValue()
    {
        await using var peer = await StartAsync();
        // GetConfigValue returns 42 and Send fails with HMI_E_FAIL. Every other host call,
        // ReplaceConfigValue among them, keeps Peer's default code 0.
        peer.Answer = (request, answer) =>
        {
            if ((string?)request["command"]!["method"] == "GetConfigValue") answer["command"]!["returnValue"] = new JObject { ["type"] = "Value", ["value"] = 42 };
            if ((string?)request["command"]!["method"] == "Send") answer["error"] = new JObject { ["code"] = (int)ErrorValue.HMI_E_FAIL, ["message"] = "no" };
        };
        await peer.InitAsync();

        // Commands run in order: Config reads x and writes it to y, Send sends "hello" and gets
        // the injected error, and Log's message also reaches Peer as a Send host call.
        var response = await RequestAsync(peer, Command("Config"), Command("Send"), Command("Log"));

        var replace = await peer.ReceiveAsync(m => (string?)m["command"]?["method"] == "ReplaceConfigValue");
        Assert.Equal("y", (string?)replace["command"]!["arguments"]!["path"]!["value"]);
        // The 42 answered for x arrives as the value written to y, nested three value levels deep.
        Assert.Equal(42, (int)replace["command"]!["arguments"]!["value"]!["value"]!["value"]!);
        // The first recorded Send is the one from the Send command, since Log comes after it.
        var send = await peer.ReceiveAsync(m => (string?)m["command"]?["method"] == "Send");
        Assert.Equal("hello", (string?)send["command"]!["arguments"]!["message"]!["value"]!["name"]);
        // ReplaceConfigValue got code 0, so Config reads as success. The error injected into
        // Send's answer comes back as Send's ErrorValue.
        Assert.Equal((int)ErrorValue.HMI_SUCCESS, (int)ReadValue(response, 0));
        Assert.Equal((int)ErrorValue.HMI_E_FAIL, (int)ReadValue(response, 1));
        // Waits only for the log message; ReceiveAsync throws TimeoutException if it does not
        // arrive within Peer.Wait.
        await peer.ReceiveAsync(m => (string?)m["command"]?["method"] == "Send" && (string?)m["command"]!["arguments"]?["message"]?["value"]?["name"] == "logged");
    }

    [Fact]
    public async Task Localization_AnswersAnInterfaceTypedPropertyUnderItsValuesType()
    {
        await using var peer = await StartAsync();
        await peer.InitAsync();

        // Handler 2 addresses the EventLocalizationListener, whose handler does nothing. The
        // localizable is sent with the type tag Message and a serialized Message as its value.
        var response = await peer.RequestAsync(4, "Listener", "OnRequest", $$$"""{"handler":{"type":"System.UInt32","value":2},"locale":{"type":"System.String","value":"en"},"localizable":{"type":"Message","value":{{{new Message(new Context(), Severity.Info, "m").ToJson(false, true)}}}}}""");

        // In the answer, the property's type tag must be Message, the type of the value it holds.
        Assert.Equal("Message", (string?)response["command"]!["arguments"]!["localizable"]!["type"]);
    }

    [Fact]
    public async Task SetRemoteRequestTimeout_WritesTheTimeSpanSoItsAnswerCanBeRead()
    {
        await using var peer = await StartAsync();
        await peer.InitAsync();

        // The read value is the TotalSeconds of the assigned TimeSpan, because a C# assignment
        // yields the value assigned. So 2.5 comes back once setting the property returns.
        Assert.Equal(2.5, (double)ReadValue(await RequestAsync(peer, Command("Timeout")), 0));
    }

    [Fact]
    public async Task Raw_LoadsTheExtensionFromItsBytesWithItsPath()
    {
        // --raw loads the extension from its bytes. Init still prints TcHmiApplication.Path, and
        // that output must contain the extension's folder.
        await using var peer = await StartAsync("--raw");
        await peer.InitAsync();

        Assert.Contains(Path.GetDirectoryName(Extension.Value)!, (await peer.CloseAsync()).Output);
    }

    [Theory]
    [InlineData("Receive")]
    [InlineData("Send")]
    public async Task JsonSchema_RejectsAMessageThatBreaksIt_AndReceivingGoesOn(string mode)
    {
        // The schema caps id at 100. The theory runs once with validation on receiving and once on
        // sending.
        await using var peer = await StartAsync("""--json-schema={"properties":{"id":{"maximum":100}}}""", $"--json-schema-validation={mode}");
        await peer.InitAsync();

        // Id 1000 breaks the schema; SendAsync sends it without waiting for an answer.
        await peer.SendAsync(1000, "Listener", "OnRequest", Arguments(Command("Echo", "ping")));
        // This test's requests use ids 2, 1000 and 4, so an error on a message with an odd id
        // comes from the Interop itself.
        var rejected = await peer.ReceiveAsync(m => m["error"] is not null && (int)m["id"]! % 2 == 1);
        Assert.NotEqual(0, (int)rejected["error"]!["code"]!);
        // A valid Echo afterwards still gets its answer, so one rejected message does not stop
        // receiving.
        Assert.Equal("ping", (string)ReadValue(await RequestAsync(peer, Command("Echo", "ping")), 0)!);
    }

    [Fact]
    public async Task Close_DisposesTheExtensionAndMainReturns()
    {
        await using var peer = await StartAsync();
        await peer.InitAsync();

        // Closing the WebSocket makes Main return 0 after it disposes the extension, whose Dispose
        // prints Disposed.
        var (exitCode, output) = await peer.CloseAsync();

        Assert.Equal(0, exitCode);
        Assert.Contains("Disposed", output);
    }
}
