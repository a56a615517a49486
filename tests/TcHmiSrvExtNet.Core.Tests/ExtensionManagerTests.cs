using System;
using System.Reflection;
using System.Reflection.Emit;
using TcHmiSrv.Core;
using TcHmiSrv.Management;

[assembly: ExtensionType(typeof(TcHmiSrvExtNet.Core.Tests.TestExtension))]

namespace TcHmiSrvExtNet.Core.Tests;

public class TestExtension
{
    /// <summary>
    /// Init stores its arguments here so the test can check that the manager passed on the same
    /// host and context.
    /// </summary>
    public static (ITcHmiSrvExtHost Host, Context Context) Initialized;

    public ErrorValue Init(ITcHmiSrvExtHost host, Context context)
    {
        Initialized = (host, context);
        return ErrorValue.HMI_SUCCESS;
    }

    public int Add(int a, int b) => a + b;
}

public class ExtensionManagerTests
{
    [Fact]
    public void ExtensionManager_InitializesTheAttributedTypeOnceAndInvokesItsMethods()
    {
        using var manager = new ExtensionManager(typeof(TestExtension).Assembly);
        var host = HostRecorder.Create<ITcHmiSrvExtHost>();
        var context = new Context();

        Assert.Equal(ErrorValue.HMI_SUCCESS, manager.Initialize(host, context));
        Assert.True(manager.IsInitialized);
        Assert.Equal((host, context), TestExtension.Initialized);
        Assert.Equal(5, manager.InvokeMethod("Add", new object[] { 2, 3 }));
        // The manager accepts Initialize only once; a second call throws even with the same
        // arguments.
        Assert.Throws<InvalidOperationException>(() => manager.Initialize(host, context));
    }

    [Fact]
    public void ExtensionManager_FindsTheTypeNamedAfterTheAssembly()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Ext"), AssemblyBuilderAccess.Run);
        // CreateType is needed so the assembly holds a finished type. Its name is the assembly
        // name repeated, "Ext.Ext".
        assembly.DefineDynamicModule("Ext").DefineType("Ext.Ext", TypeAttributes.Public).CreateType();

        using var manager = new ExtensionManager(assembly);

        Assert.Equal("Ext", manager.Name);
        // The default ToString gives the full type name, so "Ext.Ext" shows the methods are
        // invoked on an instance of that type.
        Assert.Equal("Ext.Ext", manager.InvokeMethod("ToString", Array.Empty<object>()));
    }
}
