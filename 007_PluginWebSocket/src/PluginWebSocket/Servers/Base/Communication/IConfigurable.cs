namespace PluginWebSocket.Servers.Base.Communication;

/// <summary>
///   Defines the interface for a configurable entity.
/// </summary>
/// <typeparam name="T">
///   The type of configuration.
/// </typeparam>
public interface IConfigurable<out T>
{
#region Properties

   /// <summary>
   ///   Gets the configuration of the entity.
   /// </summary>
   T Configuration { get; }

#endregion
}
