using System;

namespace PluginWebSocket.Events;

/// <summary>
///   Provides data for the event that occurs when an error occurred.
/// </summary>
public sealed class ErrorEventArgs(Exception exception)
 : EventArgs
{
#region Properties

   /// <summary>
   ///   Gets the exception that has occurred.
   /// </summary>
   public Exception Exception { get; } = exception;

#endregion
}
