/*
 * Holds the IANA dynamic and private port range, 49152 through 65535, inclusive bounds.
 */
using Internals.Limits;

namespace PluginWebSocket.Servers.Common
{
    internal static class IANA
    {
        private const ushort MinPort = 49152;
        private const ushort MaxPort = 65535;
        public static readonly Internals.Limits.Range<ushort> PortRange = new Internals.Limits.Range<ushort>(MinPort, MaxPort);
    }
}
