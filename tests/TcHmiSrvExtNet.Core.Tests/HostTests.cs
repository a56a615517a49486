/*
 * Checks that the extension's listener, error and logging code reach the host through the
 * interface passed to TcHmiApplication.Init. A DispatchProxy stands in for that host: it records
 * each call with its arguments and answers with a settable error value, so the tests can read what
 * was sent and make the host refuse a call. Because Init builds one shared host for the process,
 * tests clear the recorded calls first and put back any changed result when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TcHmiSrv.Core;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Listeners;

namespace TcHmiSrvExtNet.Core.Tests;

/// <summary>
/// A host that records every call and answers with <see cref="Result"/> (or a default value).
/// </summary>
public class HostRecorder : DispatchProxy
{
    /// <summary>
    /// Each entry holds the invoked method's name and the argument array exactly as the proxy
    /// received it.
    /// </summary>
    public List<(string Name, object?[]? Args)> Calls { get; } = new();

    public ErrorValue Result { get; set; }

    public static T Create<T>() where T : class => DispatchProxy.Create<T, HostRecorder>();

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        Calls.Add((method!.Name, args));
        var type = method.ReturnType;
        if (type == typeof(ErrorValue)) return Result;
        if (type == typeof(Task<ErrorValue>)) return Task.FromResult(Result);
        // typeof(void) counts as a value type, so it is excluded here and void methods get null
        // instead of an instance.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

public class HostTests
{
    // TcHmiApplication.Init runs once per process, so all tests share this host (tests of one class run one at a time).
    private static readonly HostRecorder s_host = InitApplication();

    private static HostRecorder InitApplication()
    {
        var host = HostRecorder.Create<ITcHmiSrvExtMultiHost>();
        TcHmiApplication.Init(host, new Context { Domain = "Ext" }, new Value());
        // The proxy object derives from HostRecorder as well as implementing the interface, so the
        // cast through object succeeds.
        return (HostRecorder)(object)host;
    }

    private static void Handler(object? sender, EventArgs e) { }

    private static void OtherHandler(object? sender, EventArgs e) { }

    [Fact]
    public void Listener_RegistersWithTheFirstHandlerAndUnregistersWithTheLast()
    {
        s_host.Calls.Clear();
        var listener = new ShutdownListener();

        // Only this first subscription registers with the host; the second add and the removal of
        // the first handler leave it registered.
        listener.OnShutdown += Handler;
        listener.OnShutdown += OtherHandler;
        listener.OnShutdown -= Handler;
        Assert.Equal(new[] { "RegisterListener" }, s_host.Calls.Select(c => c.Name));
        Assert.Same(listener, s_host.Calls[0].Args![1]);
        // The context comes from the one given to Init, so its domain reads "Ext".
        Assert.Equal("Ext", ((Context)s_host.Calls[0].Args![0]!).Domain);

        listener.OnShutdown -= OtherHandler;
        Assert.Equal(new[] { "RegisterListener", "UnregisterListener" }, s_host.Calls.Select(c => c.Name));
    }

    [Fact]
    public void Listener_ThrowsWhenTheHostRefusesTheRegistration()
    {
        // The registration call now returns a failure code, and the listener turns it into an
        // exception carrying that code.
        s_host.Result = ErrorValue.HMI_E_SERVER;
        try
        {
            var exception = Assert.Throws<TcHmiException>(() => new ShutdownListener().OnShutdown += Handler);
            Assert.Equal(ErrorValue.HMI_E_SERVER, exception.Result);
        }
        finally
        {
            // Restores success so later tests on the shared host are not refused.
            s_host.Result = ErrorValue.HMI_SUCCESS;
        }
    }

    [Fact]
    public void AsyncLogger_SendsTheMessageThroughTheHost()
    {
        s_host.Calls.Clear();

        TcHmiAsyncLogger.Send(Severity.Warning, "Hot", "90");

        var (name, args) = Assert.Single(s_host.Calls);
        var message = (Message)args![1]!;
        // The single argument "90" is stored under the key "0", and the domain is taken from the
        // context given to Init.
        Assert.Equal(("Send", "Hot", Severity.Warning, "Ext", "90"), (name, message.Name, message.Severity, message.Domain, (string)message.Parameters["0"]));
    }
}
