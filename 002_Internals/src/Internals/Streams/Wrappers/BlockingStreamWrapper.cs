/*
 * A stream wrapper whose reader and writer share one new BlockingStream per wrapper instance.
 */
namespace Internals.Streams.Wrappers {
    internal abstract class BlockingStreamWrapper< TStreamReader, TStreamWriter > : GenericStreamWrapper< BlockingStream, TStreamReader, TStreamWriter > {

        protected BlockingStreamWrapper() { }

    }
}
