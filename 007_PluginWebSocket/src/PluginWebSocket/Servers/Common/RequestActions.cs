using System;

namespace PluginWebSocket.Servers.Common;

/// <summary>
///   Defines the action to perform for this request.
/// </summary>
[Flags]
public enum RequestActions
{
   /// <summary>
   ///   This request is forbidden and should be rejected.
   /// </summary>
   Reject = 0,
   
   /// <summary>
   ///   This request is accepted, e.g. by calling <see cref="INWebSocketServer{TWebSocketClient}.ClientConnected" />
   /// </summary>
   Accept = 1,
   
   /// <summary>
   ///   This request is perfectly fine, but should not be accepted by
   ///   <see cref="INWebSocketServer{TWebSocketClient}.ClientConnected" />.
   ///   The request may be kept and accepted or rejected later.
   /// </summary>
   Continue = 2
}
