/*
 * Builds a reader and a writer from a stream wrapper once, at construction, and owns both.
 * Disposal disposes the writer, then the reader, each only if it implements IDisposable, and runs
 * once per instance under a lock.
 */
using Internals.Streams.Wrappers;
using System;
using System.Diagnostics;

namespace Internals.Streams {
    internal class StreamReaderWriter< TStreamReader, TStreamWriter > : IStreamReaderWriter< TStreamReader, TStreamWriter > {

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _isDisposedLock = new Object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Boolean _isDisposed;

        public TStreamReader StreamReader { get; }

        public TStreamWriter StreamWriter { get; }

        public StreamReaderWriter(IStreamWrapper< TStreamReader, TStreamWriter > streamWrapper) {
            if ( streamWrapper == null ) {
                throw new ArgumentNullException( nameof(streamWrapper) );
            }

            // The wrapper's runtime type is used only to name the wrapper in the error for a null
            // reader or writer.
            var type = streamWrapper.GetType();
            // The reader is created before the writer; if either is null, construction fails with
            // InvalidOperationException.
            StreamReader = ThrowIfNull( type, streamWrapper.CreateReader() );
            StreamWriter = ThrowIfNull( type, streamWrapper.CreateWriter() );
        }

        private static T ThrowIfNull< T >(Type type, T created) {
            if ( type == null ) {
                throw new ArgumentNullException( nameof(type) );
            }
            if ( created == null ) {
                throw new InvalidOperationException( $"Instance of type '{type}' must return an instance of type '{typeof(T)}' that cannot be null." );
            }

            return created;
        }

        /// <summary>
        /// The writer is disposed before the reader. With a StreamWrapper, both are built on the
        /// same stream. Called with false, this only marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            lock ( _isDisposedLock ) {
                if ( !_isDisposed ) {
                    if ( disposing ) {
                        if ( StreamWriter is IDisposable writer ) {
                            writer.Dispose();
                        }

                        if ( StreamReader is IDisposable reader ) {
                            reader.Dispose();
                        }
                    }

                    _isDisposed = true;
                }
            }
        }

        public void Dispose() {
            Dispose( true );
        }

    }
}
