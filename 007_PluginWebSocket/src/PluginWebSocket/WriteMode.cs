namespace PluginWebSocket;

/// <summary>
///   Specifies the kind of operation that is written.
/// </summary>
internal enum WriteMode
{
   /// <summary>
   /// The numeric values are fixed explicitly, so every written mode keeps its number if members
   /// are reordered or added.
   /// </summary>
   Constructor = 0,
   CloseMode = 1,
   Connect = 2,
   MessageReceived = 3,
   BytesReceived = 4,
   CloseReceived = 5,
   ConnectionClosed = 6,
   ConnectionChanged = 7,
   ReceiveDataCompleted = 8,
   Error = 9,
   Destructor = 10,
   Disposed = 11,
   Abort = 12,
   Close = 13,
   SendBytes = 14,
   SendMessage = 15,
   ReceiveData = 16,
   CancelReceiveData = 17
}
