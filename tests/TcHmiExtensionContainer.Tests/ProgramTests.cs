/*
 * Builds a throwaway install in a temporary folder: stub API versions under API/<version>, each
 * with a Core assembly carrying that version. Each version also has an Interop under a framework
 * folder that prints its version and arguments, writes failed to standard error and returns a
 * chosen exit code. The container from the build output is copied in and run with dotnet, so its
 * exit code and output show which API it picked and how it passed the arguments on. Each test gets
 * a new folder, which Dispose deletes again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using TcHmiExtensionContainer.Interop.Tests;

namespace TcHmiExtensionContainer.Tests;

/// <summary>
/// Runs the container's Main as a process on a folder laid out as the Program expects:
/// the container, API/&lt;version&gt;/TcHmiSrvExtNet.Core.dll and API/&lt;version&gt;/&lt;framework&gt;/TcHmiExtensionContainer.Interop.dll.
/// </summary>
public sealed class ProgramTests : IDisposable
{
    /// <summary>
    /// Prepended to every compiled source so each assembly declares .NET 10 as its target
    /// framework.
    /// </summary>
    private const string Framework = "[assembly: System.Runtime.Versioning.TargetFramework(\".NETCoreApp,Version=v10.0\")]";
    private readonly string _root = Directory.CreateTempSubdirectory("container").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>Compiles a throwaway assembly into <paramref name="directory"/>.</summary>
    private static string Compile(string directory, string name, string source, bool exe = false, params string[] references)
    {
        Directory.CreateDirectory(directory);
        var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
        // References are the framework's System.*.dll files without the Native ones, plus the core
        // library and any extra paths. Setting exe builds a console application, which the stub
        // Interop's Main needs.
        var compilation = CSharpCompilation.Create(name, [CSharpSyntaxTree.ParseText(Framework + source)],
            Directory.GetFiles(runtime, "System.*.dll").Where(f => !f.Contains("Native")).Append(typeof(object).Assembly.Location).Concat(references).Select(f => MetadataReference.CreateFromFile(f)),
            new CSharpCompilationOptions(exe ? OutputKind.ConsoleApplication : OutputKind.DynamicallyLinkedLibrary));
        var path = Path.Combine(directory, name + ".dll");
        var result = compilation.Emit(path);
        Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
        return path;
    }

    /// <summary>An API version folder whose interop prints its arguments and returns <paramref name="exitCode"/>.</summary>
    private string Api(string version, int exitCode, string framework = "net10.0")
    {
        var directory = Path.Combine(_root, "API", version);
        // The Core stub holds nothing but its assembly version.
        Compile(directory, "TcHmiSrvExtNet.Core", "[assembly: System.Reflection.AssemblyVersion(\"" + version + "\")] public class Api {}");
        // The stub Interop prints its version and arguments so tests can see which one ran; its
        // exit code identifies it as well.
        Compile(Path.Combine(directory, framework), "TcHmiExtensionContainer.Interop",
            "static class P { static int Main(string[] a) { System.Console.WriteLine(\"" + version + " \" + string.Join(\" \", a)); System.Console.Error.WriteLine(\"failed\"); return " + exitCode + "; } }", true);
        return directory;
    }

    /// <summary>An extension that references TcHmiSrvExtNet.Core 2.4.0.0, or no API when <paramref name="api"/> is false.</summary>
    private string Extension(bool api = true)
    {
        var reference = Compile(Path.Combine(_root, "ref"), "TcHmiSrvExtNet.Core", "[assembly: System.Reflection.AssemblyVersion(\"2.4.0.0\")] public class Api {}");
        return api
            ? Compile(Path.Combine(_root, "ext"), "MyExt", "public class Ext : Api {}", false, reference)
            : Compile(Path.Combine(_root, "ext"), "MyExt", "public class Ext {}");
    }

    private static void Copy(string directory, string target)
    {
        // Copies only the top-level files, overwriting, so it can run again on the same target.
        foreach (var file in Directory.GetFiles(directory))
            File.Copy(file, Path.Combine(Directory.CreateDirectory(target).FullName, Path.GetFileName(file)), true);
    }

    private (int ExitCode, string Output, string Error) Run(params string[] arguments)
    {
        // The container and what it needs are copied into the root for every run; overwriting lets
        // a test call Run twice.
        Copy(AppContext.BaseDirectory, _root);
        var start = new ProcessStartInfo(Peer.Dotnet) { WorkingDirectory = _root, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(_root, "TcHmiExtensionContainer.dll"));
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        // Standard output is read asynchronously while standard error is read to its end, so
        // neither pipe can fill up and block the process.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60000));
        return (process.ExitCode, output.Result, error);
    }

    [Fact]
    public void Start_TakesNewestApiWithSameMajorAndReturnsInteropExitCode()
    {
        Api("2.3.0.0", 1);
        Api("2.5.0.0", 42);
        Api("12.9.0.0", 2);
        Api("3.0.0.0", 3);
        var extension = Extension();

        var (exitCode, output, _) = Run($"--assembly-path={extension}", "--x=y");

        Assert.Equal(42, exitCode);
        Assert.Contains("2.5.0.0", output);
        Assert.Contains($"--assembly-path={extension}", output);
        Assert.Contains("--x=y", output);
    }

    [Fact]
    public async Task Start_RunsTheRealInteropWhichConnectsAndReturnsWhenThePeerCloses()
    {
        // The real API: the Core of the build and, beside it, the Interop with what it needs.
        var core = typeof(TcHmiSrv.Core.Value).Assembly.Location;
        // The API folder is named after the build's Core version, and the whole build output is
        // copied in as its net10.0 Interop folder.
        var api = Path.Combine(_root, "API", typeof(TcHmiSrv.Core.Value).Assembly.GetName().Version!.ToString());
        Copy(AppContext.BaseDirectory, Path.Combine(api, "net10.0"));
        File.Copy(core, Path.Combine(api, "TcHmiSrvExtNet.Core.dll"));
        var extension = Compile(Path.Combine(_root, "ext"), "MyExt", "namespace MyExt { public class MyExt { public TcHmiSrv.Core.ErrorValue Init() => 0; } }", false, core);
        Copy(AppContext.BaseDirectory, _root);

        // Peer launches the container rather than the Interop. The test passes once a connection
        // reaches Peer and closing it ends the process with code 0.
        await using var peer = await Peer.StartAsync(Path.Combine(_root, "TcHmiExtensionContainer.dll"), _root, $"--assembly-path={extension}");

        Assert.Equal(0, (await peer.CloseAsync()).ExitCode);
    }

    [Fact]
    public void Start_PrefersExactVersionAndStripsOsComponentOfFrameworkFolder()
    {
        Api("2.4.0.0", 7, "net10.0-windows");
        Api("2.5.0.0", 42);

        Assert.Equal(7, Run($"--assembly-path={Extension()}").ExitCode);
    }

    [Fact]
    public void Redirect_WritesPrefixedOutputAndErrorToLogFile()
    {
        Api("2.4.0.0", 0);

        var (exitCode, output, _) = Run($"--assembly-path={Extension()}", "--redirect");

        Assert.Equal(0, exitCode);
        // With --redirect nothing reaches standard output; a single log file named after the
        // extension takes it instead.
        Assert.Empty(output);
        var log = Directory.GetFiles(_root, "TcHmiExtensionContainer.Core.*.MyExt.dat").Single();
        var lines = File.ReadAllLines(log);
        // Output lines are framed by [II] and error lines by [EE].
        Assert.Contains(lines, line => line.StartsWith("[II] 2.4.0.0 ") && line.EndsWith(" [II]"));
        Assert.Contains("[EE] failed [EE]", lines);
    }

    [Fact]
    public void Errors_PrintExceptionAndExitWithItsHResult()
    {
        var (exitCode, _, error) = Run($"--assembly-path={Extension(false)}");
        // An extension without a Core reference gives DllNotFoundException, and the exit code is
        // the low byte of its HResult.
        Assert.Equal(new DllNotFoundException().HResult & 0xFF, exitCode);
        Assert.Contains(nameof(DllNotFoundException), error);

        (exitCode, _, error) = Run($"--assembly-path={Extension()}");
        // With a Core reference but no API folder at all, the container fails with
        // DirectoryNotFoundException.
        Assert.Equal(new DirectoryNotFoundException().HResult & 0xFF, exitCode);
        Assert.Contains(nameof(DirectoryNotFoundException), error);
    }
}
