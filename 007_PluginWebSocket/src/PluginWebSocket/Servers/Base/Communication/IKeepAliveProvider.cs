using System.Threading;

using PluginWebSocket.Servers.Base.Communication.Callbacks;

namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
/// This internal extension of the configurator performs the actual check. A null cancellation token
/// means the check runs without cancellation. The changed callback's result tells whether the
/// connection should be closed.
/// </summary>
internal interface IKeepAliveProvider
 : IKeepAliveConfigurator
{
   /// <summary>
   ///   Checks whether the client connection is alive or not.
   /// </summary>
   /// <param name="changedCallback">
   ///   The callback to call if the connection state changed.
   /// </param>
   /// <param name="errorCallback">
   ///   The callback to call if an error ocurred while sending the keep-alive packet.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   <c>true</c>, if the client connection is alive, <c>false</c> otherwise.
   /// </returns>
   bool CheckAlive(ConnectionChangedCallback changedCallback, ConnectionErrorCallback errorCallback,
      CancellationToken? cancellationToken);
}
