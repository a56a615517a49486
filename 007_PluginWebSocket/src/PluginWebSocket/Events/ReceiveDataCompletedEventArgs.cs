using System;
using System.Threading.Tasks;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when receiving data has completed.
/// </summary>
public sealed class ReceiveDataCompletedEventArgs(Task receiveDataTask)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the completed task that received the data.
   /// </summary>
   public Task ReceiveDataTask { get; } = receiveDataTask;

#endregion
}
