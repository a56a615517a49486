/*
 * Immutable settings for the HTTP WebSocket server: the listener, the protocol, the bind address
 * and the range of ports to search. The port is not stored here. It is read from the listener each
 * time, so the endpoint shows the port the listener actually bound after Start has chosen one from
 * the range.
 */
using System;
using System.Diagnostics;
using System.Net;
using Internals.Limits;
using PluginWebSocket.Servers.Base.Communication;

namespace PluginWebSocket.Servers.Protocols.Http.Communication
{
    public readonly struct HttpConfiguration : IConfiguration
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ErrorInvalidConfiguration = "Invalid HTTP configuration.";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpListener _listener;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WebSocketProtocol _protocol;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPAddress _address;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Range<ushort> _portRange;

        /// <summary>
        /// Builds a new endpoint on every read. Before a successful start this reports the port the
        /// listener was built with, which is 0 when a range is to be searched.
        /// </summary>
        public WebSocketEndpoint Endpoint => new(_protocol, _address, RetrievePort());

        internal HttpConfiguration(HttpListener listener, WebSocketProtocol protocol, IPAddress address, Range<ushort> portRange)
        {
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            _protocol = protocol;
            _address = address ?? throw new ArgumentNullException(nameof(address));

            // A minimum of port 0 is accepted only when the range excludes its minimum, so an
            // included port 0 can never be tried.
            if (portRange.Minimum == default && !portRange.RangeModes.HasFlag(RangeModes.ExclusiveMinimum))
                throw new ArgumentOutOfRangeException(nameof(portRange), portRange.Minimum, "Index was out of range. Minimum must be greater than zero.");

            _portRange = portRange;
        }

        internal IPAddress RetrieveAddress() => _address;

        internal Range<ushort> RetrievePortRange() => _portRange;

        internal ushort RetrievePort()
        {
            // The constructor rejects a null listener, so this throws only for a
            // default(HttpConfiguration) that no constructor set up.
            return _listener != null ? _listener.Port : throw new InvalidOperationException(ErrorInvalidConfiguration);
        }
    }
}
