using System;
using System.Net.Security;
using System.Net.Sockets;

using PluginWebSocket.Clients;
using PluginWebSocket.Servers.Base;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Protocols.Tcp.Communication;
using PluginWebSocket.Servers.Protocols.Tcp.Communication.Security;

namespace PluginWebSocket.Servers.Protocols.Tcp;

/// <summary>
///   Defines the interface for a TCP WebSocket server.
/// </summary>
public interface ITcpWebSocketServer
 : INWebSocketServer<TcpConfiguration, TcpRequest, TcpConnection, WebSocketClient<System.Net.WebSockets.WebSocket>>,
   INWebSocketServer<WebSocketClient<System.Net.WebSockets.WebSocket>>, ISecurable
{
#region Events

   /// <summary>
   ///   Occurs when a connection needs to be secured by SSL/TLS.
   /// </summary>
   /// <remarks>
   ///   <para>
   ///     The event starts an SSL/TLS handshake which <b>blocks</b> until the handshake
   ///     has been finished!
   ///   </para>
   ///   <para>
   ///     In accordance with the documentation of
   ///     <see href="https://learn.microsoft.com/en-us/dotnet/api/system.net.security.sslstream.authenticateasserver">SslStream.AuthenticateAsServer Method</see>
   ///     and
   ///     <see href="https://learn.microsoft.com/en-us/dotnet/api/system.net.security.sslstream.authenticateasclient">SslStream.AuthenticateAsClient Method</see>,
   ///     the event waits until the negotiations to secure the incoming connection as either a server or as a client
   ///     have been finished. Note that this might be an issue
   ///     on websites that use SSL/TLS extensively.
   ///   </para>
   /// </remarks>
   event Func<object, EventArgs, SslConfiguration?> SecureConnection;

#endregion
}
