namespace PluginWebSocket.Events;

/// <summary>
///   Defines the interface for event arguments of a receipt comprising data.
/// </summary>
/// <typeparam name="TData">
///   The type of data of the event.
/// </typeparam>
public interface IReceivedEventArgs<out TData>
{
#region Properties

   /// <summary>
   ///   Gets the received data.
   /// </summary>
   TData Data { get; }

#endregion
}
