/*
 * Runs the extension container process, driven by its --key=value arguments. It connects a
 * WebSocket client to the endpoint, builds a RemoteServerExtensionProxy from the remaining
 * arguments and that client, and then blocks until receiving ends and the client reports the
 * connection closed. The proxy is disposed after that, and 0 is returned. Any exception thrown
 * along the way is written to standard error, and its HResult becomes the exit code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Internals.CommandLine;

using PluginWebSocket;
using PluginWebSocket.Clients;

using TcHmiExtensionContainer.Interop.Proxy;

namespace TcHmiExtensionContainer.Interop
{
    /// <summary>
    /// The entry point the container invokes with all its <c>--key=value</c> arguments: connects to
    /// the server's WebSocket endpoint, hosts the extension until the server closes the connection,
    /// and returns the exit code.
    /// </summary>
    internal static class Program
    {
        #region Constants

        /// <summary>
        /// Returned only after receiving has ended and the close has been signalled.
        /// </summary>
        private const int ExitSuccess = 0;

        /// <summary>
        /// Argument keys without the leading dashes. "raw" is checked only for presence, and its
        /// value is ignored. "endpoint" and "assembly-path" are read with the indexer. The others
        /// are read with GetValueOrDefault and may be absent.
        /// </summary>
        private const string ArgumentIdentifierAssemblyPath = "assembly-path";
        private const string ArgumentIdentifierEndpoint = "endpoint";
        private const string ArgumentIdentifierRaw = "raw";
        private const string ArgumentIdentifierTimeoutMilliseconds = "timeout-milliseconds";
        private const string ArgumentIdentifierRuntimeConfiguration = "runtime-configuration";
        private const string ArgumentIdentifierTypeMappings = "type-mappings";
        private const string ArgumentIdentifierAssemblyMappings = "assembly-mappings";
        private const string ArgumentIdentifierJsonSchema = "json-schema";
        private const string ArgumentIdentifierJsonSchemaValidation = "json-schema-validation";
        private const string ArgumentIdentifierRequestTimeout = "request-timeout";

        #endregion

        private static int Main(string[] args)
        {
            try
            {
                // Parsing comes first, so malformed arguments fail before any connection is
                // opened.
                var arguments = ArgumentCollection.Parse(args);

                // The proxy takes this client, and disposing the proxy disposes it.
                var client = new WebSocketClient();
                var closed = new TaskCompletionSource();
                // The handler is attached before ConnectAsync, so even a close that happens early
                // completes the task waited on at the end of Main. TrySetResult tolerates the
                // event firing more than once.
                client.ConnectionClosed += (sender, e) => closed.TrySetResult();
                // Blocks synchronously until the connection is established, because Main is not
                // async.
                client.ConnectAsync(WebSocketEndpoint.Parse(arguments[ArgumentIdentifierEndpoint])).GetAwaiter().GetResult();

                // Disposing the proxy disposes the host (with the connection and the client)
                // before the extension.
                using (new RemoteServerExtensionProxy(
                    arguments[ArgumentIdentifierAssemblyPath],
                    arguments.ContainsKey(ArgumentIdentifierRaw),
                    GetInt32(arguments, ArgumentIdentifierTimeoutMilliseconds),
                    arguments.GetValueOrDefault(ArgumentIdentifierRuntimeConfiguration),
                    GetMappings(arguments, ArgumentIdentifierTypeMappings), GetMappings(arguments, ArgumentIdentifierAssemblyMappings),
                    arguments.GetValueOrDefault(ArgumentIdentifierJsonSchema), Enum.Parse<JsonSchemaValidationModes>(arguments.GetValueOrDefault(ArgumentIdentifierJsonSchemaValidation) ?? nameof(JsonSchemaValidationModes.None)),
                    GetInt32(arguments, ArgumentIdentifierRequestTimeout), client))
                {
                    // The receive loop runs on this thread. The closed task is awaited afterwards,
                    // so ConnectionClosed must have fired before the proxy and the connection are
                    // disposed.
                    client.ReceiveDataAsync().GetAwaiter().GetResult();
                    closed.Task.GetAwaiter().GetResult();
                }

                // A missing json-schema-validation argument parses the name of
                // JsonSchemaValidationModes.None. Enum.Parse<T>(string) is case-sensitive, so the
                // given value must match a member name exactly.
                return ExitSuccess;
            }
            catch (Exception exception)
            {
                // Full exception text, including the stack trace, goes to standard error for the
                // container to read.
                Console.Error.WriteLine(exception.ToString());
                return exception.HResult;
            }
        }

        /// <summary>
        /// A missing value means -1, i.e. waiting without a time limit.
        /// </summary>
        private static int GetInt32(ArgumentCollection arguments, string key)
        {
            var value = arguments.GetValueOrDefault(key);
            // Example: "--request-timeout=5000" gives 5000. An absent key gives -1, which
            // TimeSpan.FromMilliseconds turns into the infinite timeout. Parsing uses the
            // invariant culture, and a non-numeric value throws FormatException, which Main
            // catches.
            return value is null ? -1 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// e.g. <c>--type-mappings=int=System.Int32;string=System.String</c>.
        /// </summary>
        private static IReadOnlyDictionary<string, string> GetMappings(ArgumentCollection arguments, string key)
        {
            // The example gives {"int": "System.Int32", "string": "System.String"}. Split('=', 2)
            // keeps any further '=' in the value, and empty segments from doubled ';' are skipped.
            // An absent key yields null. A segment without '=' or a repeated key throws.
            return arguments.GetValueOrDefault(key)?.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(mapping => mapping.Split('=', 2)).ToDictionary(mapping => mapping[0], mapping => mapping[1]);
        }
    }
}
