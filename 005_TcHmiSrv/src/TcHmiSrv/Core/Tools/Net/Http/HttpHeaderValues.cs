/*
 * Holds the chunked transfer-coding value as a const string.
 */
namespace TcHmiSrv.Core.Tools.Net.Http
{
    internal static class HttpHeaderValues
    {
        // MARK: Values
        public const string Chunked = "chunked";
    }
}
