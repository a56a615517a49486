using System;

namespace PluginWebSocket.Communication.Connections;

/// <summary>
///   Identifies the supported connection types.
/// </summary>
/// <remarks>
///   The description of the WebSocket connection types is taken, but not limited to from,
///   <see href="https://datatracker.ietf.org/doc/html/rfc6455#section-5.6">RFC 6455 Section 5.6</see>.
/// </remarks>
[Flags]
public enum ConnectionTypes
{
   /// <summary>
   ///   Specifies that no connection type has been identified.
   /// </summary>
   None = 0,

   /// <summary>
   ///   Specifies a data frame of text data e.g. UTF-8 encoded text data.
   /// </summary>
   Text = 1 << 0,

   /// <summary>
   ///   Specifies a data frame of binary data, where the interpretation of the data is left to the application.
   /// </summary>
   Binary = 1 << 1,

   /// <summary>
   ///   Specifies the data frames a client connection handles: text data.
   /// </summary>
   Client = Text
}
