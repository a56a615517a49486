/*
 * Starts the stub server with the example extension and a config file holding counter 0. It then
 * feeds two request lines on standard input, closes it, and checks what the server printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using TcHmiExtensionContainer.Interop.Tests;

namespace TcHmiExtensionContainer.Tests;

/// <summary>
/// Runs the server stand-in (stubs/Server) as the README says, with the example extension and
/// requests on its input.
/// </summary>
public sealed class ServerTests
{
    [Fact]
    public void StandIn_PrintsTheExtensionsAnswers_AnEmptyCommandNameGetsItsError()
    {
        var configuration = Path.Combine(Directory.CreateTempSubdirectory("server").FullName, "config.json");
        File.WriteAllText(configuration, """{"counter":0}""");
        var start = new ProcessStartInfo(Peer.Dotnet) { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var argument in new[] { "Server.dll", "ExampleExtension.dll", configuration }) start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, argument));

        using var process = Process.Start(start)!;
        // Add sums the array to 6. The second line, " 7", starts with a space, so its command name
        // is empty and the extension answers with error 1.
        process.StandardInput.Write("Add [1,2,3]\n 7\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEndAsync();
        // Closing the input lets the server finish; it must exit within 60 seconds.
        Assert.True(process.WaitForExit(60000));

        Assert.Contains("Add: 6", output.Result);
        Assert.Contains(": error 1 Unknown command ''.", output.Result);
        Assert.Contains("Exit code: 0", output.Result);
    }
}
