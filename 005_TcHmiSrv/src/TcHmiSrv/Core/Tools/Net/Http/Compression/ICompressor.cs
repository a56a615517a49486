using System.IO;
using System.IO.Compression;

// MARK: Using Directives

namespace TcHmiSrv.Core.Tools.Net.Http.Compression
{
    /// <summary>
    /// Name is the encoding token that goes with Content-Encoding.
    /// </summary>
    public interface ICompressor
    {
        // MARK: Properties
        string Name
        {
            get;
        }


        // MARK: Methods
        Stream CreateCompressionStream(Stream stream, CompressionMode mode, bool leaveOpen);
    }
}
