/*
 * Standard HTTP header names kept as const strings, so each use is inlined into the referencing
 * code at compile time.
 */
namespace TcHmiSrv.Core.Tools.Net.Http
{
    internal static class HttpHeaderKeys
    {
        // MARK: Values
        public const string ContentEncoding = "Content-Encoding";

        public const string ContentLength = "Content-Length";

        public const string Location = "Location";

        public const string TransferEncoding = "Transfer-Encoding";
    }
}
