using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.WebSockets;

namespace PluginWebSocket.Clients;

/// <summary>
///   Represents a client WebSocket that implements a WebSocket protocol.
/// </summary>
public class WebSocketClient
 : WebSocketClient<ClientWebSocket>
{
#region Constants and Read-Only Fields

   /// <summary>
   ///   Represents the status code for a valid completion.
   /// </summary>
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   private const int StatusCodeOk = 4200;

#endregion
#region (De)Constructors

   /// <summary>
   ///   Initializes a new instance of the <see cref="WebSocketClient" />
   ///   and deriving classes.
   /// </summary>
   public WebSocketClient()
    : base(new ClientWebSocket())
   { }

#endregion
#region Methods

   /// <summary>
   ///   Checks whether the close status indicates a normal closure.
   /// </summary>
   /// <param name="closeStatus">
   ///   The close status.
   /// </param>
   /// <returns>
   ///   <c>true</c>, if the close is a normal close, <c>false</c> otherwise.
   /// </returns>
   public static bool CheckNormalClosure(WebSocketCloseStatus closeStatus) =>
      closeStatus is WebSocketCloseStatus.NormalClosure or (WebSocketCloseStatus)StatusCodeOk;

   /// <summary>
   ///   Creates a diagnostic WebSocket client wrapper around an actual WebSocket client.
   /// </summary>
   /// <param name="webSocket">
   ///   The actual WebSocket client that is diagnosed.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint to connect to with the WebSocket client.
   /// </param>
   /// <param name="client">
   ///   The source that has invoked the diagnosed connection.
   /// </param>
   /// <param name="writer">
   ///   The writer where to print the diagnostic information.
   /// </param>
   /// <returns>
   ///   The diagnostic WebSocket client.
   /// </returns>
   public static WebSocketClient<TWebSocket> CreateDiagnostic<TWebSocket>(TWebSocket webSocket, WebSocketEndpoint? endpoint, object? client, TextWriter writer)
      where TWebSocket : WebSocket =>
      new DiagnosticWebSocketClient<TWebSocket>(webSocket, endpoint, client, writer);

   /// <summary>
   ///   Creates a diagnostic WebSocket client wrapper around an actual WebSocket client.
   /// </summary>
   /// <param name="webSocket">
   ///   The actual WebSocket client that is diagnosed.
   /// </param>
   /// <param name="endpoint">
   ///   The endpoint to connect to with the WebSocket client.
   /// </param>
   /// <param name="writer">
   ///   The writer where to print the diagnostic information.
   /// </param>
   /// <returns>
   ///   The diagnostic WebSocket client.
   /// </returns>
   public static WebSocketClient<TWebSocket> CreateDiagnostic<TWebSocket>(TWebSocket webSocket, WebSocketEndpoint? endpoint, TextWriter writer)
      where TWebSocket : WebSocket =>
      CreateDiagnostic(webSocket, endpoint, null, writer);

   /// <summary>
   ///   Creates a diagnostic WebSocket client wrapper around an actual WebSocket client.
   /// </summary>
   /// <param name="webSocket">
   ///   The actual WebSocket client that is diagnosed.
   /// </param>
   /// <param name="writer">
   ///   The writer where to print the diagnostic information.
   /// </param>
   /// <returns>
   ///   The diagnostic WebSocket client.
   /// </returns>
   public static WebSocketClient<TWebSocket> CreateDiagnostic<TWebSocket>(TWebSocket webSocket, TextWriter writer)
      where TWebSocket : WebSocket =>
      CreateDiagnostic(webSocket, null, writer);
      
#endregion
}
