using System;

namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
/// Exposes the keep-alive settings to clients and servers. The interval sets how often checks run,
/// and the time sets how long the peer may stay silent.
/// </summary>
public interface IKeepAliveConfigurator
{
   /// <summary>
   /// Gets or sets a value describing the keep-alive interval,
   /// e.g. 1 second.
   /// </summary>
   public TimeSpan KeepAliveInterval { get; set; }
   
   /// <summary>
   /// Gets or sets a value indicating the keep-alive time in which the client expects
   /// packets from the server, e.g. 5 seconds.
   /// </summary>
   public TimeSpan KeepAliveTime { get; set; }

   /// <summary>
   /// Gets a value indicating whether keep-alive checking is currently active.
   /// </summary>
   bool KeepAliveRunning { get; }
}
