namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Defines the interface for configuration.
/// </summary>
public interface IConfiguration
{
#region Properties

   /// <summary>
   /// Gets the endpoint the configured server binds to.
   /// </summary>
   WebSocketEndpoint Endpoint { get; }

#endregion
}
