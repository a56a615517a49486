/*
 * Declares a factory interface that creates a stream reader and a stream writer.
 */
namespace Internals.Streams.Wrappers
{
    internal interface IStreamWrapper<out TStreamReader, out TStreamWriter>
    {
        TStreamReader CreateReader();

        TStreamWriter CreateWriter();
    }
}
