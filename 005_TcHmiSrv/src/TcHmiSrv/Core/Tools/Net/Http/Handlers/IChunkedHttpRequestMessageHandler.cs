/*
 * Receives data as a byte buffer slice given by offset and count.
 */
namespace TcHmiSrv.Core.Tools.Net.Http.Handlers
{
    public interface IChunkedHttpRequestMessageHandler
    {
        // MARK: Methods
        void Write(byte[] buffer, int offset, int count);
    }
}
