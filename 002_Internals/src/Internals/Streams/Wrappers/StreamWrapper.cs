/*
 * Holds one stream and hands it to subclass factories for a reader and a writer. The interface
 * methods are explicit, so they are reached only through IStreamWrapper, and every object they
 * return is built on that same stream.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Internals.Streams.Wrappers {
    internal abstract class StreamWrapper< TStreamReader, TStreamWriter > : IStreamWrapper< TStreamReader, TStreamWriter > {

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Stream _stream;

        protected abstract TStreamReader CreateReader(Stream stream);

        protected abstract TStreamWriter CreateWriter(Stream stream);

        protected StreamWrapper(Stream stream) {
            _stream = stream ?? throw new ArgumentNullException( nameof(stream) );
        }

        /// <summary>
        /// Nothing is cached, so each call builds another reader over the same stream.
        /// </summary>
        TStreamReader IStreamWrapper< TStreamReader, TStreamWriter >.CreateReader() {
            return CreateReader( _stream );
        }

        TStreamWriter IStreamWrapper< TStreamReader, TStreamWriter >.CreateWriter() {
            return CreateWriter( _stream );
        }

    }
}
