using PluginWebSocket.Servers.Protocols.Tcp.Communication.Security;

namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Defines the interface for a securable entity.
/// </summary>
public interface ISecurable
{
#region Methods

   /// <summary>
   ///   Secures an unsafe connection.
   /// </summary>
   /// <returns>
   ///   The SSL configuration.
   /// </returns>
   SslConfiguration Secure();

#endregion
}
