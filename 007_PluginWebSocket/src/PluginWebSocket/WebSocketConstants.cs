/*
 * Holds shared WebSocket defaults: receive buffer size, keep-alive interval and whether
 * HttpListener runs on this platform.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace PluginWebSocket
{
    public static class WebSocketConstants
    {
        #region Private data members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const UInt16 BytesPerKilobyte = 1024;

        public const int DefaultReceiveBufferSize = 1024 * 16; // 16 KB

        #endregion
        #region Public and private static properties

        /// <summary>
        /// TimeSpan(0, 0, 10) means hours, minutes, seconds: ten seconds.
        /// </summary>
        public static TimeSpan DefaultKeepAliveTime => new TimeSpan(0, 0, 10);

        public static bool IsHttpSupported => HttpListener.IsSupported;

        #endregion
    }
}
