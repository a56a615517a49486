using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when a text message has been received.
/// </summary>
public sealed class MessageReceivedEventArgs(string message)
 : EventArgs, IReceivedEventArgs<string>
{
#region Properties

   /// <summary>
   ///   Gets the received message.
   /// </summary>
   public string Data { get; } = message;

#endregion
}
