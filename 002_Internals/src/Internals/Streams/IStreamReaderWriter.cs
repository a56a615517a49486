/*
 * Declares an interface that exposes a paired stream reader and writer.
 */
namespace Internals.Streams
{
    internal interface IStreamReaderWriter<out TStreamReader, out TStreamWriter>
    {
        TStreamReader StreamReader { get; }
        TStreamWriter StreamWriter { get; }
    }
}
