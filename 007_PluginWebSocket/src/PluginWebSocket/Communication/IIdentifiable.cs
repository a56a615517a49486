namespace PluginWebSocket.Communication;

/// <summary>
///   Defines the interface for an identifiable entity.
/// </summary>
/// <typeparam name="TIdentifier">
///   The type of identifier of the entity.
/// </typeparam>
public interface IIdentifiable<out TIdentifier>
{
#region Properties

   /// <summary>
   ///   Gets the id of the entity.
   /// </summary>
   TIdentifier Id { get; }

#endregion
}
