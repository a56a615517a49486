/*
 * Immutable settings for accepting a WebSocket request: sub-protocol, receive buffer size,
 * keep-alive interval and time, and accept timeout.
 */
using System;
using System.Net.WebSockets;
using System.Threading;

namespace PluginWebSocket.Servers.Common
{
    public sealed class RequestOptions
    {
        /// <summary>
        /// Values are stored as given, with no range checks.
        /// </summary>
        public RequestOptions(string? subProtocol, int receiveBufferSize, TimeSpan keepAliveInterval, TimeSpan keepAliveTime, TimeSpan acceptTimeout)
        {
            SubProtocol = subProtocol;
            ReceiveBufferSize = receiveBufferSize;
            KeepAliveInterval = keepAliveInterval;
            KeepAliveTime = keepAliveTime;
            AcceptTimeout = acceptTimeout;
        }

        /// <summary>
        /// Defaults: no sub-protocol, a 16384-byte (16 KiB) receive buffer, the framework's default
        /// keep-alive interval, the library's default keep-alive time, and an accept wait with no
        /// timeout.
        /// </summary>
        public RequestOptions() : this(null, 16384, WebSocket.DefaultKeepAliveInterval, WebSocketConstants.DefaultKeepAliveTime, Timeout.InfiniteTimeSpan)
        {
        }

        /// <summary>
        /// Builds a new instance on each read rather than sharing one.
        /// </summary>
        public static RequestOptions Default
        {
            get
            {
                return new RequestOptions();
            }
        }

        public string? SubProtocol
        {
            get;
        }

        public int ReceiveBufferSize
        {
            get;
        }

        public TimeSpan KeepAliveInterval
        {
            get;
        }

        public TimeSpan KeepAliveTime
        {
            get;
        }

        public TimeSpan AcceptTimeout
        {
            get;
        }
    }
}
