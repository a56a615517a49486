using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Internals.Synchronization.Tasks.Extensions;

using JetBrains.Annotations;

using PluginWebSocket.Data;

namespace PluginWebSocket.Clients.Extensions;

/// <summary>
///   Provides extension methods for <see cref="WebSocket" /> and deriving classes.
/// </summary>
public static class WebSocketExtensions
{
#region Constants and Read-Only Fields

   /// <summary>
   ///   The UTF-8 encoding without a byte order mark.
   /// </summary>
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   private static readonly Encoding s_utf8 = new UTF8Encoding(false);

   /// <summary>
   ///   The UTF-8 encoding with a preceding byte order mark.
   /// </summary>
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   private static readonly Encoding s_utf8Bom = new UTF8Encoding(true);

#endregion
#region Methods

   /// <summary>
   ///   Encodes a message.
   /// </summary>
   /// <param name="message">
   ///   The message to send.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether to emit a byte order mark at the beginning of the
   ///   encoded message.
   /// </param>
   /// <returns>
   ///   The encoded message.
   /// </returns>
   [PublicAPI]
   public static byte[] EncodeMessage(string message, bool useByteOrderMark)
   {
      // A null message throws here instead of inside the encoder. An empty message yields an empty
      // byte array.
      ArgumentNullExceptionExtensions.ThrowIfNull(message, nameof(message));

      // Both encodings are shared static instances. UTF8Encoding has no mutable state, so
      // concurrent callers can use them.
      Encoding encoding = useByteOrderMark ? s_utf8Bom : s_utf8;
      byte[] preamble = encoding.GetPreamble();
      byte[] bytes = new byte[preamble.Length + encoding.GetByteCount(message)];
      Buffer.BlockCopy(preamble, 0, bytes, 0, preamble.Length);
      encoding.GetBytes(message, 0, message.Length, bytes, preamble.Length);

      return bytes;
   }

   /// <summary>
   ///   Sends a data of the specified kind asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the data.
   /// </param>
   /// <param name="data">
   ///   The bytes of the data to send.
   /// </param>
   /// <param name="messageType">
   ///   The message type to send asynchronously over the WebSocket.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   private static async Task SendDataAsync(this WebSocket webSocket, byte[] data, WebSocketMessageType messageType, CancellationToken cancellationToken)
   {
      ArgumentNullExceptionExtensions.ThrowIfNull(webSocket, nameof(webSocket));
      ArgumentNullExceptionExtensions.ThrowIfNull(data, nameof(data));

      // The segment spans the whole array from offset 0, so every byte of the data is sent.
      ArraySegment<byte> buffer = new(data);

      // Passing true for endOfMessage sends the whole array as one complete message, never as a
      // fragment. A WebSocket allows only one outstanding send at a time, so callers must not
      // overlap sends on the same socket.
      await webSocket.SendAsync(buffer, messageType, true, cancellationToken).GetAwaitable();
   }

   /// <summary>
   ///   Sends bytes of binary data or text data asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the data.
   /// </param>
   /// <param name="bytes">
   ///   The bytes of data to send.
   /// </param>
   /// <param name="isText">
   ///   Specifies whether the <paramref name="bytes" /> are binary data or encoded text data.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, byte[] bytes, bool isText, CancellationToken cancellationToken) =>
      SendDataAsync(webSocket, bytes, isText ? WebSocketMessageType.Text : WebSocketMessageType.Binary, cancellationToken);

   /// <summary>
   ///   Sends bytes of binary data or text data asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the data.
   /// </param>
   /// <param name="bytes">
   ///   The bytes of data to send.
   /// </param>
   /// <param name="isText">
   ///   Specifies whether the <paramref name="bytes" /> are binary data or encoded text data.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, byte[] bytes, bool isText) =>
      SendDataAsync(webSocket, bytes, isText, CancellationToken.None);

   /// <summary>
   ///   Sends <paramref name="bytes" /> of binary data or text data asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the data.
   /// </param>
   /// <param name="bytes">
   ///   The bytes of data to send.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The method assumes that <paramref name="bytes" /> are the binary data of the message.
   /// </remarks>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, byte[] bytes, CancellationToken cancellationToken) =>
      SendDataAsync(webSocket, bytes, WebSocketMessageType.Binary, cancellationToken);

   /// <summary>
   ///   Sends <paramref name="bytes" /> of binary data or text data asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the data.
   /// </param>
   /// <param name="bytes">
   ///   The bytes of data to send.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The method assumes that <paramref name="bytes" /> are the binary data of the message.
   /// </remarks>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, byte[] bytes) =>
      SendDataAsync(webSocket, bytes, CancellationToken.None);

   /// <summary>
   ///   Sends a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the message.
   /// </param>
   /// <param name="message">
   ///   The message to send.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether to emit a byte order mark at the beginning of the
   ///   encoded text message.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, string message, bool useByteOrderMark, CancellationToken cancellationToken) =>
      webSocket.SendDataAsync(EncodeMessage(message, useByteOrderMark), WebSocketMessageType.Text, cancellationToken);

   /// <summary>
   ///   Sends a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the message.
   /// </param>
   /// <param name="message">
   ///   The message to send.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether to emit a byte order mark at the beginning of the
   ///   encoded text message.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, string message, bool useByteOrderMark) =>
      webSocket.SendDataAsync(message, useByteOrderMark, CancellationToken.None);

   /// <summary>
   ///   Sends a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the message.
   /// </param>
   /// <param name="message">
   ///   The message data to send.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The message is encoded with the UTF-8 encoding without byte order mark before sending.
   /// </remarks>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, string message, CancellationToken cancellationToken) =>
      webSocket.SendDataAsync(message, false, cancellationToken);

   /// <summary>
   ///   Sends a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which to send the message.
   /// </param>
   /// <param name="message">
   ///   The message data to send.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous send operation.
   /// </returns>
   /// <remarks>
   ///   The message is encoded with the UTF-8 encoding without byte order mark before sending.
   /// </remarks>
   [PublicAPI]
   public static Task SendDataAsync(this WebSocket webSocket, string message) =>
      webSocket.SendDataAsync(message, false, CancellationToken.None);

   /// <summary>
   ///   Checks whether the specified WebSocket is in a state to receive data from its peer or not.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <returns>
   ///   <c>true</c>, if the WebSocket can receive data, <c>false</c> otherwise.
   /// </returns>
   [PublicAPI]
   public static bool CanReceiveData(this WebSocket webSocket)
   {
      // This throws for a null socket instead of reporting false.
      ArgumentNullExceptionExtensions.ThrowIfNull(webSocket, nameof(webSocket));

      WebSocketState webSocketState = webSocket.State;

      // CloseSent still counts as able to receive, because the peer's close frame has yet to
      // arrive. CloseReceived, Closed, Aborted, None and Connecting all return false.
      return webSocketState is WebSocketState.Open or WebSocketState.CloseSent;
   }

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="buffer">
   ///   The buffer in which the received bytes are stored.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether byte order marks should be emitted while the bytes of
   ///   an incoming message are read.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation. The task result is the received data.
   /// </returns>
   [PublicAPI]
   public static async Task<object?> ReceiveDataAsync(this WebSocket webSocket, ArraySegment<byte> buffer, bool useByteOrderMark, CancellationToken cancellationToken)
   {
      // The buffer is not validated. A default ArraySegment has a null array and fails at the
      // first write to the stream.
      ArgumentNullExceptionExtensions.ThrowIfNull(webSocket, nameof(webSocket));

      // Setup
      Encoding encoding = useByteOrderMark ? s_utf8Bom : s_utf8;

      using MemoryStream stream = new();

      // Read whole message
      WebSocketReceiveResult result;

      // The loop concatenates every fragment of one message into the stream. Memory use grows with
      // the message size, not with the buffer size.
      do
      {
         // The same buffer is reused for every fragment. Its bytes must be copied out before the
         // next receive overwrites them.
         result = await webSocket.ReceiveAsync(buffer, cancellationToken).GetAwaitable();
         // Only result.Count bytes are copied, starting at the segment's offset. A close frame
         // usually reports a count of 0 and adds nothing.
         await stream.WriteAsync(buffer.Array!, buffer.Offset, result.Count, cancellationToken).GetAwaitable();
      } while (!result.EndOfMessage);

      // Handle messages
      switch (result.MessageType)
      {
         // The message type of the final fragment decides how the collected bytes are interpreted.
         case WebSocketMessageType.Text:
         {
            using StreamReader reader = new(stream, encoding);

            // Writing leaves the position at the end of the stream. Without this rewind the reader
            // would return an empty string.
            stream.Position = 0;

            // This StreamReader constructor also detects byte order marks by default. A leading
            // mark in the received bytes is therefore consumed rather than returned as text.
            string id = await reader.ReadToEndAsync().GetAwaitable();
            WebSocketTextData data = new(id);

            return data;
         }
         case WebSocketMessageType.Binary:
         {
            // ToArray copies the full stream content regardless of the current position. An empty
            // binary message yields an empty array.
            byte[] bytes = stream.ToArray();
            WebSocketBinaryData data = new(bytes);

            return data;
         }
         // A close frame is returned as data rather than thrown. The caller decides whether to
         // answer it with its own close.
         case WebSocketMessageType.Close:
         {
            // If no close status is present, assume an empty close status.
            WebSocketCloseData data = new(result.CloseStatus ?? WebSocketCloseStatus.Empty, result.CloseStatusDescription);

            return data;
         }
         default:
         {
            // Any message type other than Text, Binary or Close is rejected as invalid.
            throw new WebSocketException(WebSocketError.InvalidMessageType);
         }
      }
   }

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="buffer">
   ///   The buffer in which the received bytes are stored.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether byte order marks should be emitted while the bytes of
   ///   an incoming message are read.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, ArraySegment<byte> buffer, bool useByteOrderMark) =>
      webSocket.ReceiveDataAsync(buffer, useByteOrderMark, CancellationToken.None);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="buffer">
   ///   The buffer in which the received bytes are stored.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   ///   </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The method assumes that no byte order marks are present in received messages.
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, ArraySegment<byte> buffer, CancellationToken cancellationToken) =>
      webSocket.ReceiveDataAsync(buffer, false, cancellationToken);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="buffer">
   ///   The buffer in which the received bytes are stored.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The method assumes that no byte order marks are present in received messages.
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, ArraySegment<byte> buffer) =>
      webSocket.ReceiveDataAsync(buffer, false, CancellationToken.None);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the buffer into which bytes are received.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether byte order marks should be emitted while the bytes of
   ///   an incoming message are read.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, int receiveBufferSize, bool useByteOrderMark, CancellationToken cancellationToken)
   {
      // A new buffer of the given size is allocated on every call. Callers receiving in a loop may
      // prefer the overloads that take a reusable buffer.
      ArraySegment<byte> buffer = WebSocket.CreateServerBuffer(receiveBufferSize);

      // 16384 bytes is the size the overloads without a size argument pass in, so one receive call
      // reads at most 16 KB per fragment.
      return webSocket.ReceiveDataAsync(buffer, useByteOrderMark, cancellationToken);
   }

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the buffer into which bytes are received.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether byte order marks should be emitted while the bytes of
   ///   an incoming message are read.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, int receiveBufferSize, bool useByteOrderMark) =>
      webSocket.ReceiveDataAsync(receiveBufferSize, useByteOrderMark, CancellationToken.None);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the buffer into which bytes are received.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   ///   </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The method assumes that no byte order marks are present in received messages.
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, int receiveBufferSize, CancellationToken cancellationToken) =>
      webSocket.ReceiveDataAsync(receiveBufferSize, false, cancellationToken);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="receiveBufferSize">
   ///   The size in bytes of the buffer into which bytes are received.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The method assumes that no byte order marks are present in received messages.
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, int receiveBufferSize) =>
      webSocket.ReceiveDataAsync(receiveBufferSize, false, CancellationToken.None);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether byte order marks should be emitted while the bytes of
   ///   an incoming message are read.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The buffer size is 16KB.
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, bool useByteOrderMark, CancellationToken cancellationToken) =>
      webSocket.ReceiveDataAsync(16384, useByteOrderMark, cancellationToken);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="useByteOrderMark">
   ///   Specifies whether byte order marks should be emitted while the bytes of
   ///   an incoming message are read.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   <para>The buffer size is 16KB.</para>
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, bool useByteOrderMark) =>
      webSocket.ReceiveDataAsync(useByteOrderMark, CancellationToken.None);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <param name="cancellationToken">
   ///   The cancellation token.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The method assumes that no byte order marks are present in received messages.
   ///   <para>The buffer size is 16KB.</para>
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket, CancellationToken cancellationToken) =>
      webSocket.ReceiveDataAsync(false, cancellationToken);

   /// <summary>
   ///   Receives a message asynchronously over a WebSocket.
   /// </summary>
   /// <param name="webSocket">
   ///   The WebSocket over which a message should be received.
   /// </param>
   /// <returns>
   ///   A task that represents the asynchronous receive operation.
   /// The task result is the received data.
   /// </returns>
   /// <remarks>
   ///   The method assumes that no byte order marks are present in received messages.
   ///   <para>The buffer size is 16KB.</para>
   /// </remarks>
   [PublicAPI]
   public static Task<object?> ReceiveDataAsync(this WebSocket webSocket) =>
      webSocket.ReceiveDataAsync(false, CancellationToken.None);

#endregion
}
