/*
 * Extends the in-process extension proxy with a host object that it builds from the runtime
 * configuration, mappings, JSON schema settings, request timeout and WebSocket client. The proxy
 * passes itself to that host. On disposal it tears the host down before the base class disposes
 * the loaded extension.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PluginWebSocket.Clients;

namespace TcHmiExtensionContainer.Interop.Proxy
{
    internal sealed class RemoteServerExtensionProxy : ServerExtensionProxy, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDisposable _host;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        public RemoteServerExtensionProxy(
            string path,
            bool raw,
            int timeoutMilliseconds,
            string runtimeConfiguration,
            IReadOnlyDictionary<string, string> typeMappings, IReadOnlyDictionary<string, string> assemblyMappings,
            string jsonSchema, JsonSchemaValidationModes jsonSchemaValidation,
            int requestTimeout, WebSocketClient client)
            : base(path, raw, timeoutMilliseconds)
        {
            // The host receives this proxy as its first argument. The base constructor has already
            // loaded the assembly and created the target by this point.
            _host = new TcHmiSrvExtHost(this, runtimeConfiguration, typeMappings, assemblyMappings, jsonSchema, jsonSchemaValidation, requestTimeout, client);
        }

        protected override void Dispose(bool disposing)
        {
            // The check and the host disposal run under this lock, so concurrent Dispose calls
            // dispose the host at most once.
            lock (_isDisposedLock)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // The host is disposed before base.Dispose, which means before the base
                        // class waits for running calls and disposes the target.
                        _host.Dispose();
                    }

                    base.Dispose(disposing);
                }
            }
        }
    }
}
