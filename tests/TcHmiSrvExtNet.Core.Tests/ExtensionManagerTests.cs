/*
 * Tests that ExtensionManager finds the extension type in an assembly, initializes it with a host
 * and context, and calls its methods by name through InvokeMethod. The first test uses the
 * assembly-level ExtensionType attribute in this test assembly, which names TestExtension. The
 * second compiles an ExtensionWithPath subclass to a file so the assembly has a real location. The
 * third builds an in-memory assembly without that attribute and checks that the type is found by
 * the assembly's name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using TcHmiSrv.Core;
using TcHmiSrv.Management;

[assembly: ExtensionType(typeof(TcHmiSrvExtNet.Core.Tests.TestExtension))]

namespace TcHmiSrvExtNet.Core.Tests;

public class TestExtension
{
    /// <summary>
    /// Static, so the test can read what Init received without reaching into the manager; it keeps
    /// the arguments of the most recent Init call in the process.
    /// </summary>
    public static (ITcHmiSrvExtHost Host, Context Context) Initialized;

    public ErrorValue Init(ITcHmiSrvExtHost host, Context context)
    {
        Initialized = (host, context);
        return ErrorValue.HMI_SUCCESS;
    }

    /// <summary>
    /// Reached by name through InvokeMethod; the first test passes 2 and 3 and expects 5.
    /// </summary>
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
        // A second Initialize after a successful one throws, unlike the retry after a failed Init
        // in the next test.
        Assert.Throws<InvalidOperationException>(() => manager.Initialize(host, context));
    }

    [Fact]
    public void ExtensionManager_InitializesAnExtensionWithPathAgainAfterAFailedInit()
    {
        // The counter lives in the instance, so Init fails on the first call and succeeds on the
        // second only if the manager keeps the same instance between the two calls.
        const string source = """
            [assembly: TcHmiSrv.Management.ExtensionType(typeof(PathExt))]
            public class PathExt : TcHmiSrv.Management.ExtensionWithPath
            {
                private int _calls;
                public override TcHmiSrv.Core.ErrorValue Init(TcHmiSrv.Core.ITcHmiSrvExtHost host, TcHmiSrv.Core.Context context) =>
                    ++_calls == 1 ? TcHmiSrv.Core.ErrorValue.HMI_E_FAIL : TcHmiSrv.Core.ErrorValue.HMI_SUCCESS;
            }
            """;
        var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
        // The runtime's System.*.dll files (skipping names containing Native), the core library
        // and the assemblies that declare Value and ExtensionWithPath are enough for the source to
        // compile.
        var references = Directory.GetFiles(runtime, "System.*.dll").Where(f => !f.Contains("Native")).Append(typeof(object).Assembly.Location)
            .Append(typeof(Value).Assembly.Location).Append(typeof(ExtensionWithPath).Assembly.Location);
        // A fresh temp directory gives the compiled assembly a real file path, which is later
        // expected back from ExtensionPath.
        var path = Path.Combine(Directory.CreateTempSubdirectory("manager").FullName, "PathExt.dll");
        Assert.True(CSharpCompilation.Create("PathExt", [CSharpSyntaxTree.ParseText(source)], references.Select(f => MetadataReference.CreateFromFile(f)),
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(path).Success);
        using var manager = new ExtensionManager(Assembly.LoadFrom(path));
        var host = HostRecorder.Create<ITcHmiSrvExtHost>();

        Assert.Equal(ErrorValue.HMI_E_FAIL, manager.Initialize(host, new Context()));
        Assert.Equal(ErrorValue.HMI_SUCCESS, manager.Initialize(host, new Context()));
        // get_ExtensionPath is the compiled name of the property getter, so it can be invoked like
        // any other method.
        Assert.Equal(path, manager.InvokeMethod("get_ExtensionPath", Array.Empty<object>()));
    }

    [Fact]
    public void ExtensionManager_FindsTheTypeNamedAfterTheAssembly()
    {
        // Neither the assembly nor its type carries ExtensionType, so Ext.Ext can only be found by
        // matching the assembly name.
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Ext"), AssemblyBuilderAccess.Run);
        assembly.DefineDynamicModule("Ext").DefineType("Ext.Ext", TypeAttributes.Public).CreateType();

        using var manager = new ExtensionManager(assembly);

        Assert.Equal("Ext", manager.Name);
        // Object.ToString returns the full type name, which shows that the instance is of type
        // Ext.Ext.
        Assert.Equal("Ext.Ext", manager.InvokeMethod("ToString", Array.Empty<object>()));
    }
}
