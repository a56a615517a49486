using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when binary data has been received.
/// </summary>
public sealed class BytesReceivedEventArgs(byte[] bytes)
 : EventArgs, IReceivedEventArgs<byte[]>
{
#region Properties

   /// <summary>
   ///   Gets the received bytes.
   /// </summary>
   public byte[] Data { get; } = bytes;

#endregion
}
