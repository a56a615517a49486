/*
 * Turns an accepted TcpClient into a WebSocketClient by building the server-side WebSocket through
 * reflection on a static WebSocket factory. The factory and its arguments depend on the runtime.
 * On .NET Framework it calls CreateServerWebSocket with a buffer sized from the client's receive
 * buffer. Elsewhere it calls CreateFromStream with the server flag set. The socket is then wrapped
 * in a diagnostic client when a writer is given, else a plain client.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Reflection;
using PluginWebSocket.Clients;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Protocols.Tcp.Communication;
using Internals.Runtime;

namespace PluginWebSocket.Servers.Protocols.Tcp
{
    internal static class TcpWebSocketServer
    {        
        #region Factory

        public static WebSocketClient<WebSocket> ConvertClient(TcpClient client, WebSocketEndpoint endpoint, TextWriter writer)
        {
            ArgumentNullException.ThrowIfNull(client, nameof(client));

            var clientType = typeof(WebSocket);

            var methodName = String.Empty;
            var methodParameterTypes = Array.Empty<Type>();
            var methodInvokeParameters = Array.Empty<object>();
            // In each branch the parameter type array and the argument array must keep the same
            // length and order. GetMethod matches the overload by those types, and Invoke passes
            // the arguments by position.
            if (FrameworkInformation.RunningNetFramework)
            {
                // The same size feeds both the receive-size argument and CreateServerBuffer, so
                // the buffer matches the declared size.
                var bufferSize = client.ReceiveBufferSize;

                methodName = "CreateServerWebSocket";
                methodParameterTypes = new Type[]
                                       {
                                           typeof(Stream),
                                           typeof(String),
                                           typeof(Int32),
                                           typeof(TimeSpan),
                                           typeof(ArraySegment<Byte>)
                                       };
                methodInvokeParameters = new Object[]
                                         {
                                             client.NetworkStream, 
                                             client.SubProtocol,
                                             bufferSize, 
                                             client.KeepAliveInterval,
                                             WebSocket.CreateServerBuffer(bufferSize)
                                         };
            }
            else
            {
                methodName = "CreateFromStream";
                methodParameterTypes = new Type[]
                                       {
                                           typeof(Stream),
                                           typeof(Boolean),
                                           typeof(String),
                                           typeof(TimeSpan)                                    
                                       };
                methodInvokeParameters = new Object[]
                                         {
                                             client.NetworkStream,
                                             true, // Server is always true in this implementation
                                             client.SubProtocol,
                                             client.KeepAliveInterval
                                         };
            }

            // The lookup includes non-public members. If no overload matches the exact types, this
            // throws MissingMethodException naming the method instead of going on with null.
            var method = clientType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, 
                                              methodParameterTypes, null) ??
                         throw new MissingMethodException(clientType.FullName, methodName);

            // The as cast gives null if the call returns something that is not a WebSocket. An
            // exception thrown inside the factory comes out of Invoke wrapped in
            // TargetInvocationException.
            var socket = method.Invoke(null, methodInvokeParameters) as WebSocket;

            // A null writer selects the plain client. Any writer selects the diagnostic client,
            // which also receives that writer.
            return null == writer
                       ? new WebSocketClient<WebSocket>(socket, endpoint, client)
                       : new DiagnosticWebSocketClient<WebSocket>(socket, endpoint, client, writer);
        }

        #endregion
    }
}
