using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TcHmiSrv.Core.Tools.Net.Http.Compression;
using Internals.Standard.Extensions;

namespace TcHmiSrv.Core.Tools.Net.Http.Handlers
{
    /// <summary>
    /// Represents an HTTP request message handler that handles the chunked encoding transfer for the received data.
    /// </summary>
    public abstract class ChunkedHttpRequestMessageHandler : IChunkedHttpRequestMessageHandler
    {
        /// <summary>
        /// Writes data to the output stream or a file based on an offset in the buffer and the number of bytes.
        /// </summary>
        /// <param name="buffer">An array that contains the data.</param>
        /// <param name="offset">The offset in <paramref name="buffer"/> at which to begin writing.</param>
        /// <param name="count">The number of bytes to write.</param>
        public abstract void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Initializes a new instance of the <see cref="ChunkedHttpRequestMessageHandler"/> class with an associated TwinCAT HMI server extension context and the received HTTP request.
        /// </summary>
        /// <param name="context">The TwinCAT HMI server extension context with which the received HTTP request is to be associated.</param>
        /// <param name="httpRequest">The received HTTP request that is to be handled.</param>
        protected ChunkedHttpRequestMessageHandler(Context context, HttpRequestMessage httpRequest)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            HttpRequest = httpRequest ?? throw new ArgumentNullException(nameof(httpRequest));

            var headers = HttpRequest.Headers;

            // The raw header value is kept as is and is later used as a single compressor name, so
            // a list of several encodings would not match any one key.
            ContentEncoding = headers != null && headers.TryGetValue("Content-Encoding", out string value)
                ? value
                : null;
        }

        /// <summary>
        /// Gets the TwinCAT HMI server extension context associated with the received HTTP request.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the HTTP request that is associated with the received HTTP request.
        /// </summary>
        public HttpRequestMessage HttpRequest { get; }

        /// <summary>
        /// Provides the available compressors keyed by the names of their algorithms.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly KeyedCollection<string, ICompressor> s_compressors = Compressor.Compressors;

        /// <summary>
        /// Decompresses the specified stream with a specific compressor.
        /// </summary>
        /// <param name="stream">The stream to be decompressed.</param>
        /// <param name="compressor">The compressor with which the stream is to be decompressed.</param>
        /// <param name="leaveOpen">Specifies whether to leave the specified stream open.</param>
        /// <returns>A decompressed stream.</returns>
        public static Stream ApplyDecompression(Stream stream, ICompressor compressor, bool leaveOpen) => new DecompressedStream(stream, compressor, leaveOpen);

        /// <summary>
        /// Decompresses the specified stream based on an algorithm specified by its name.
        /// </summary>
        /// <param name="stream">The stream to be decompressed.</param>
        /// <param name="name">The name of the algorithm with which the stream is to be decompressed.</param>
        /// <param name="leaveOpen">Specifies whether to leave the specified stream open.</param>
        /// <returns>A decompressed stream.</returns>
        public static Stream ApplyDecompression(Stream stream, string name, bool leaveOpen) => ApplyDecompression(stream, s_compressors[name], leaveOpen);

        /// <summary>
        /// Gets the list of all the encodings in the received HTTP request, in the order in which they were applied to the content.
        /// </summary>
        public string ContentEncoding { get; }

        /// <summary>
        /// Decompresses an output stream with the specialized compressor resulted from the name of the algorithm.
        /// </summary>
        /// <param name="stream">The output stream to be decompressed.</param>
        /// <param name="leaveOpen">Specifies whether to leave the specified output stream open.</param>
        /// <returns>A decompressed output stream.</returns>
        public Stream ApplyDecompression(Stream stream, bool leaveOpen)
        {
            var contentEncoding = ContentEncoding;
            // With no Content-Encoding the output stream is returned itself, so leaveOpen has no
            // effect in that case.
            return !string.IsNullOrEmpty(contentEncoding) ? ApplyDecompression(stream, contentEncoding, leaveOpen) : stream;
        }

        /// <summary>
        /// Write-only adapter that accepts compressed bytes and writes the decompressed result to
        /// the output stream.
        /// </summary>
        private sealed class DecompressedStream : Stream
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Stream _compressionStream;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Stream _compressedStream = new MemoryStream();

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _leaveOpen;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Stream _outputStream;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();

            public DecompressedStream(Stream outputStream, ICompressor compressor, bool leaveOpen)
            {
                _outputStream = outputStream ?? throw new ArgumentNullException(nameof(outputStream));

                if (!_outputStream.CanWrite)
                {
                    throw new ArgumentException("Stream does not support writing.", nameof(outputStream));
                }

                compressor.ThrowIfNull(nameof(compressor));

                // The decompressor reads from the in-memory buffer that Write refills, and it is
                // told not to leave that buffer open because it owns it.
                _compressionStream = compressor.CreateCompressionStream(_compressedStream, CompressionMode.Decompress, false) ?? throw new InvalidOperationException("Decompression stream cannot be null.");
                _leaveOpen = leaveOpen;
            }

            public override bool CanRead => false;

            public override bool CanSeek => false;

            public override bool CanWrite => _outputStream.CanWrite;

            public override long Length => throw new NotSupportedException("Decompressed stream does not support getting the length.");

            public override long Position
            {
                get => throw new NotSupportedException("Decompressed stream does not support getting the position.");
                set => throw new NotSupportedException("Decompressed stream does not support setting the position.");
            }

            public override void Flush()
            {
                _compressionStream.Flush();
                _outputStream.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count) => throw new NotImplementedException("Decompressed stream does not support reading.");

            public override long Seek(long offset, SeekOrigin origin) => throw new NotImplementedException("Decompressed stream does not support seeking.");

            public override void SetLength(long value) => throw new NotImplementedException("Decompressed stream does not support setting the length.");

            /// <summary>
            /// Each chunk is buffered, rewound and fully drained into the output, then the buffer
            /// is cleared so the next chunk starts at position zero.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                _compressedStream.Write(buffer, offset, count);
                _compressedStream.Position = 0;
                _compressionStream.CopyTo(_outputStream);
                _compressedStream.SetLength(0);
            }

            /// <summary>
            /// The decompressor is disposed first so any pending output is flushed before the
            /// output stream may be closed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                lock (_isDisposedLock)
                {
                    if (!_isDisposed)
                    {
                        if (disposing)
                        {
                            try
                            {
                                _compressionStream.Dispose();
                            }
                            finally
                            {
                                if (!_leaveOpen)
                                {
                                    _outputStream.Dispose();
                                }
                            }
                        }

                        _isDisposed = true;
                        base.Dispose(disposing);
                    }
                }
            }
        }
    }
}
