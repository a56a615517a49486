using System.Text;

namespace TcHmiSrv.Core.Tools.Net.Http
{
    /// <summary>
    ///     Provides a collection of constants defining the HTTP wire protocol.
    /// </summary>
    public static class HttpProtocol
    {
        /// <summary>
        ///     Denotes the HTTP CRLF character enumeration.
        /// </summary>
        /// <remarks>Carriage return line feed is a two-byte sequence consisting of a carriage return and a line feed character.</remarks>
        public const string CarriageReturnLineFeed = "\r\n";

        /// <summary>
        ///     Denotes the UTF-8 character encoding without leading Byte Order Mark (BOM).
        /// </summary>
        /// <value>The UTF-8 character encoding instance.</value>
        public static readonly Encoding DefaultEncoding = new UTF8Encoding(false);
    }
}
