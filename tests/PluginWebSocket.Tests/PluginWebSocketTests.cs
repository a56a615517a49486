/*
 * Tests for the PluginWebSocket library, each run against a real loopback socket: single- and
 * multi-client TCP servers, the HTTP server, the client, the id-matching Connection, endpoint
 * parsing and the diagnostic client. Most tests start a server with StartTcpSingleAsync, take the
 * server-side client from the task it returns, and start receiving on both sides with ReceiveAsync
 * before sending anything. Every wait on the network is bounded by Wait, so a lost message fails
 * the test with a TimeoutException instead of hanging it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using PluginWebSocket;
using PluginWebSocket.Clients;
using PluginWebSocket.Communication;
using PluginWebSocket.Communication.Connections;
using PluginWebSocket.Servers.Protocols.Http;
using PluginWebSocket.Servers.Protocols.Tcp;

namespace PluginWebSocket.Tests;

public class PluginWebSocketTests
{
    /// <summary>
    /// Five seconds is the limit for any single step; a slow or missing message shows up as a
    /// TimeoutException from WaitAsync.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Wraps a task so that awaiting it throws TimeoutException if it has not finished within Wait.
    /// </summary>
    private static async Task<T> Within<T>(Task<T> task) => await task.WaitAsync(Wait);

    /// <summary>Starts receiving on a client and hands each text message to the returned source.</summary>
    private static async Task<TaskCompletionSource<string>> ReceiveAsync<T>(WebSocketClient<T> client, Func<string, string?>? answer = null) where T : WebSocket
    {
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline inside
        // the client's message handler when the result is set.
        var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        client.MessageReceivedAsync += async (_, e) =>
        {
            // TrySetResult keeps only the first message; later messages are ignored here but still
            // answered on the next line.
            received.TrySetResult(e.Data);
            // The answer function returns null to stay silent, so a peer can reply to some
            // messages and not others.
            if (answer?.Invoke(e.Data) is { } reply) await client.SendDataAsync(reply);
        };
        // The handler is attached before receiving is started, and the returned source is awaited
        // by the caller for the first message.
        await client.ReceiveDataAsync();
        return received;
    }

    /// <summary>
    /// Returns the started server, which the caller owns and must dispose, and a task for the first
    /// client that connects.
    /// </summary>
    private static async Task<(TcpSingleWebSocketServer, Task<WebSocketClient<WebSocket>>)> StartTcpSingleAsync()
    {
        var server = new TcpSingleWebSocketServer(WebSocketProtocol.WebSocket, "127.0.0.1");
        var connected = new TaskCompletionSource<WebSocketClient<WebSocket>>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult means only the first connecting client completes the task; later clients
        // are ignored.
        server.ClientConnected += (_, e) => connected.TrySetResult(e.Client);
        await server.StartAsync();
        return (server, connected.Task);
    }

    [Fact]
    public async Task TcpSingleServer_ExchangesTextBothWays_AndCloseEndsBothReceiveLoops()
    {
        var (server, connected) = await StartTcpSingleAsync();
        // Disposing the owner at the end of the test stops the server even when an assertion
        // fails.
        await using var owner = server;
        var client = new WebSocketClient();
        var clientDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed before connecting so the end of the client's receive loop cannot be missed.
        client.ReceiveDataCompleted += (_, _) => clientDone.TrySetResult();
        await client.ConnectAsync(server.Configuration.Endpoint);
        var toClient = await ReceiveAsync(client);

        var serverClient = await Within(connected);
        var serverDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        serverClient.ReceiveDataCompleted += (_, _) => serverDone.TrySetResult();
        var toServer = await ReceiveAsync(serverClient);

        await client.SendDataAsync("ping");
        Assert.Equal("ping", await Within(toServer.Task));
        await serverClient.SendDataAsync("pong");
        Assert.Equal("pong", await Within(toClient.Task));

        // Only the client closes; the following waits check that this single close ends the
        // receive loops on both sides.
        await client.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye").WaitAsync(Wait);
        await serverDone.Task.WaitAsync(Wait);
        await clientDone.Task.WaitAsync(Wait);
        Assert.Equal(WebSocketState.Closed, client.State);
        Assert.False(client.ReceivesData);
        Assert.False(serverClient.ReceivesData);
        await client.DisposeAsync();
    }

    /// <summary>
    /// A record, so the assertion below compares id and text by value.
    /// </summary>
    private sealed record Response(int Id, string Text) : IIdentifiable<int>;

    /// <summary>
    /// Each request carries its own timeout, which lets one test use 5 seconds for an answered id
    /// and 200 ms for an unanswered one.
    /// </summary>
    private sealed record Request(int Id, string Data, TimeSpan Timeout, bool Retry = false) : IRequest<int, string>
    {
        public Exception? SendException => null;
        public bool ResponseRequired => true;
    }

    /// <summary>Messages are "id:text" both ways.</summary>
    private sealed class TestConnection(WebSocketClient client) : Connection<Response, int, WebSocketClient>(client, ConnectionTypes.Client)
    {
        /// <summary>
        /// Splits at the first colon only: "7:answer" gives id 7 and text "answer", and any later
        /// colons stay in the text.
        /// </summary>
        protected override Response GetResponse(string message)
        {
            var parts = message.Split(':', 2);
            return new Response(int.Parse(parts[0]), parts[1]);
        }
    }

    [Fact]
    public async Task Connection_GetsTheResponseWithItsId_OrTimesOut()
    {
        var (server, connected) = await StartTcpSingleAsync();
        await using var owner = server;
        await using var connection = new TestConnection(new WebSocketClient());
        await connection.ConnectAsync(server.Configuration.Endpoint);
        await connection.StartAsync();
        // The peer answers "7:..." with "7:answer" and leaves every other id unanswered.
        await ReceiveAsync(await Within(connected), m => m.StartsWith("7:") ? "7:answer" : null);

        // The reply "7:answer" is matched to the pending request by its id 7.
        var response = await Within(connection.SendAsync(new Request(7, "7:question", Wait)));
        Assert.Equal(new Response(7, "answer"), response);
        // Nothing answers id 8, so the request ends after its 200 ms timeout with a
        // TimeoutException.
        await Assert.ThrowsAsync<TimeoutException>(() => connection.SendAsync(new Request(8, "8:question", TimeSpan.FromMilliseconds(200))));
    }

    [Fact]
    public async Task Connection_RetriedRequest_EndsWhenTheCallerCancels()
    {
        var (server, connected) = await StartTcpSingleAsync();
        await using var owner = server;
        await using var connection = new TestConnection(new WebSocketClient());
        await connection.ConnectAsync(server.Configuration.Endpoint);
        await connection.StartAsync();
        // The peer answers nothing, so the request waits again after each timeout until canceled.
        await ReceiveAsync(await Within(connected));

        using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        // With Retry set and a 100 ms timeout, the request times out about three times before the
        // 300 ms cancellation ends it.
        var send = connection.SendAsync(new Request(9, "9:question", TimeSpan.FromMilliseconds(100), true), cancellation.Token);
        // Checks that the retried send actually ends within Wait, rather than retrying forever.
        Assert.Same(send, await Task.WhenAny(send, Task.Delay(Wait)));
        // After cancellation the caller still sees a TimeoutException, not an
        // OperationCanceledException.
        await Assert.ThrowsAsync<TimeoutException>(() => send);
    }

    [Fact]
    public async Task TcpMultiServer_AcceptsTwoClientsAtOnce()
    {
        await using var server = new TcpMultiWebSocketServer(WebSocketProtocol.WebSocket, "127.0.0.1");
        var count = 0;
        var both = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Interlocked because the two connections may raise ClientConnected on different threads
        // at once.
        server.ClientConnected += (_, _) => { if (Interlocked.Increment(ref count) == 2) both.TrySetResult(); };
        await server.StartAsync();

        await using var first = new WebSocketClient();
        await using var second = new WebSocketClient();
        await first.ConnectAsync(server.Configuration.Endpoint);
        await second.ConnectAsync(server.Configuration.Endpoint);
        await both.Task.WaitAsync(Wait);
        Assert.Equal(WebSocketState.Open, first.State);
        Assert.Equal(WebSocketState.Open, second.State);
    }

    [Fact]
    public async Task HttpSingleServer_SkipsABusyPort_AcceptsAClientAndExchangesAMessage()
    {
        // The first port of the range is taken, so the listener has to go on to the next one.
        var busy = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 makes the system pick a free port, which this listener then holds for the rest of
        // the test.
        busy.Start();
        try
        {
            var busyPort = (ushort)((IPEndPoint)busy.LocalEndpoint).Port;
            // The allowed range starts at the busy port and runs 50 ports above it.
            await using var server = new HttpSingleWebSocketServer(WebSocketProtocol.WebSocket, "127.0.0.1", busyPort, (ushort)(busyPort + 50));
            var connected = new TaskCompletionSource<WebSocketClient<WebSocket>>(TaskCreationOptions.RunContinuationsAsynchronously);
            server.ClientConnected += (_, e) => connected.TrySetResult(e.Client);
            await server.StartAsync();
            var endpoint = server.Configuration.Endpoint;
            // The server must have skipped the held port and bound to another one in the range.
            Assert.NotEqual(busyPort, endpoint.Port);

            await using var client = new WebSocketClient();
            await client.ConnectAsync(endpoint);
            var toClient = await ReceiveAsync(client);
            // The server side answers each message with "echo " in front of it.
            await ReceiveAsync(await Within(connected.Task), m => "echo " + m);
            await client.SendDataAsync("hello");
            Assert.Equal("echo hello", await Within(toClient.Task));
        }
        finally
        {
            busy.Stop();
        }
    }

    [Fact]
    public void WebSocketEndpoint_ParsesAndFormatsIPv4AndIPv6()
    {
        var v4 = WebSocketEndpoint.Parse("ws://127.0.0.1:8080");
        // Tuples compare protocol, address and port in one assertion.
        Assert.Equal((WebSocketProtocol.WebSocket, IPAddress.Loopback, (ushort)8080), (v4.Protocol, v4.Address, v4.Port));
        Assert.Equal("ws://127.0.0.1:8080", v4.ToString());

        var v6 = WebSocketEndpoint.Parse("wss://[::1]:443");
        Assert.Equal((WebSocketProtocol.WebSocketSecure, IPAddress.IPv6Loopback, (ushort)443), (v6.Protocol, v6.Address, v6.Port));
        Assert.Equal("wss://[::1]:443", v6.ToString());
        // Formatting and parsing again gives back an equal endpoint, including the bracketed IPv6
        // address.
        Assert.Equal(v6, WebSocketEndpoint.Parse(v6.ToString()));
        // The http scheme is not a WebSocket protocol, so TryParse rejects it.
        Assert.False(WebSocketEndpoint.TryParse("http://127.0.0.1:80", out _));
    }

    [Fact]
    public async Task DiagnosticClient_WritesWhatItSendsAndReceives()
    {
        var (server, connected) = await StartTcpSingleAsync();
        await using var owner = server;
        var log = new StringWriter();
        // The diagnostic client writes a line to the log for each thing it does.
        var client = WebSocketClient.CreateDiagnostic(new ClientWebSocket(), log);
        await client.ConnectAsync(server.Configuration.Endpoint);
        var toClient = await ReceiveAsync(client);
        await ReceiveAsync(await Within(connected), _ => "world");
        await client.SendDataAsync("hello");
        await Within(toClient.Task);
        // The client is disposed before the log is read, so the "Destructor" line the last
        // assertion looks for is already written.
        await client.DisposeAsync();

        var text = log.ToString();
        // Entries carry an eight-digit hexadecimal id, with padded spaces before it and before the
        // message.
        Assert.Matches(@"\(START: +[0-9A-F]{8}\) SendMessage: +hello", text);
        Assert.Matches(@"\(START: +[0-9A-F]{8}\) MessageReceived: +world", text);
        Assert.Matches(@"\(COMPLETE: [0-9A-F]{8}\) Destructor", text);
    }

    [Fact]
    public async Task TcpServer_KeepsAcceptingAfterANonWebSocketRequest()
    {
        var (server, connected) = await StartTcpSingleAsync();
        await using var owner = server;
        var unhandled = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler disposes the unmatched request itself and signals that the server has seen
        // it.
        server.UnhandledRequest += (_, e) => { ((IDisposable)e.Request).Dispose(); unhandled.TrySetResult(); };
        using (var plain = new System.Net.Sockets.TcpClient())
        {
            await plain.ConnectAsync(IPAddress.Loopback, server.Configuration.Endpoint.Port);
            // A plain GET with no Upgrade headers, which the server reports as unhandled instead
            // of accepting as a WebSocket.
            await plain.GetStream().WriteAsync("GET / HTTP/1.1\r\nHost: localhost\r\n\r\n"u8.ToArray());
            await unhandled.Task.WaitAsync(Wait);
        }

        await using var client = new WebSocketClient();
        // The token ends the connect after Wait, should the server have stopped accepting.
        await client.ConnectAsync(server.Configuration.Endpoint, new CancellationTokenSource(Wait).Token);
        await Within(connected);
    }

    [Fact]
    public async Task TcpServer_AcceptsAConnectionHeaderWithSeveralTokens()
    {
        var (server, connected) = await StartTcpSingleAsync();
        await using var owner = server;
        using var plain = new System.Net.Sockets.TcpClient();
        await plain.ConnectAsync(IPAddress.Loopback, server.Configuration.Endpoint.Port);
        // Browsers send "Connection: keep-alive, Upgrade".
        await plain.GetStream().WriteAsync("GET / HTTP/1.1\r\nHost: localhost\r\nUpgrade: websocket\r\nConnection: keep-alive, Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n"u8.ToArray());
        // The handshake counts as accepted once the server raises ClientConnected for this raw
        // socket.
        await Within(connected);
    }

    [Fact]
    public async Task TcpServer_SelectsOneOfSeveralOfferedSubProtocols()
    {
        var (server, connected) = await StartTcpSingleAsync();
        await using var owner = server;
        await using var client = new WebSocketClient();
        client.Options!.AddSubProtocol("first");
        client.Options.AddSubProtocol("second");
        await client.ConnectAsync(server.Configuration.Endpoint, new CancellationTokenSource(Wait).Token);
        // When several subprotocols are offered, the first one is chosen, and both sides agree on
        // it.
        Assert.Equal("first", client.SubProtocol);
        Assert.Equal("first", (await Within(connected)).SubProtocol);
    }

    [Fact]
    public async Task TcpClient_ReadEndsWhenThePeerCloses()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            using var peer = new System.Net.Sockets.TcpClient();
            await peer.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            // Wraps the socket accepted by the listener, so the peer is the other end of a real
            // connection.
            using var client = new PluginWebSocket.Servers.Protocols.Tcp.Communication.TcpClient(await listener.AcceptTcpClientAsync());
            peer.Close();
            // Read blocks, so it runs on the thread pool; it returns 0 once the peer has closed.
            Assert.Equal(0, await Task.Run(() => client.Read(out _)).WaitAsync(Wait));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task TcpServer_StartsAgainAfterStop_AndDisposesAfterStop()
    {
        var (server, connected) = await StartTcpSingleAsync();
        // Stopping and starting the same instance must work, and the endpoint is read again after
        // the restart.
        await server.StopAsync();
        await server.StartAsync();
        Assert.True(server.IsStarted);

        await using (var client = new WebSocketClient())
        {
            await client.ConnectAsync(server.Configuration.Endpoint, new CancellationTokenSource(Wait).Token);
            // The ClientConnected handler from the first start is still attached, so this
            // connection completes the task made before the restart.
            await Within(connected);
        }
        await server.StopAsync();
        // Disposing a server that has already been stopped must still finish within Wait.
        await server.DisposeAsync().AsTask().WaitAsync(Wait);
    }
}
