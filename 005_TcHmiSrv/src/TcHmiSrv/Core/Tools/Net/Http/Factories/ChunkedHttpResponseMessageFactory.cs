/*
 * Turns a readable stream into a series of HTTP response messages. Each Read call takes up to a
 * requested number of bytes. The first call also builds the status and headers, and every message
 * that is not the last gets the next value passed in. The framing chosen on the first call governs
 * all later calls: the whole body in one message, raw pieces under a known Content-Length, or
 * chunked transfer encoding with hex-sized chunks that end in an empty chunk. An optional
 * compressor wraps the input in a nested stream that compresses it block by block, and Dispose
 * releases the input according to leaveOpen.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Internals.Standard.Extensions;
using Internals.Synchronization.Properties;
using TcHmiSrv.Core.Tools.Net.Http.Compression;

namespace TcHmiSrv.Core.Tools.Net.Http.Factories
{
    /// <summary>
    /// Represents an HTTP response message factory (<see cref="HttpResponseMessage"/>) that supports content of any size and encoding using the chunked transfer encoding.
    /// </summary>
    public class ChunkedHttpResponseMessageFactory : IDisposable
    {
        /// <summary>
        /// Contains the maximum number of hexadecimal digits (bytes) that a <see cref="int"/> value can be converted to by reserving a capacity of 8.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int CapacityMaxLength = sizeof(int) << 1;

        /// <summary>
        /// Contains the number of bytes reserved for the two carriage return line feeds that enclose the chunk data.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int CapacityCarriageReturn = 4;

        /// <summary>
        /// Contains the default buffer length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int DefaultBufferSize = 1024;

        /// <summary>
        /// Either the caller's stream or, when a compressor was given, a CompressedStream wrapping
        /// it; every read goes through this field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Stream _inputStream;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _leaveOpen;

        /// <summary>
        /// Set from the Content-Length header of the first response; stays 0 under chunked framing,
        /// where only an empty read ends the body.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _contentLength;

        /// <summary>
        /// True once the first response chose Transfer-Encoding chunked; from then on CreateChunk
        /// frames each piece, and only an empty read completes the body.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isChunked;

        /// <summary>
        /// Running total of bytes taken from _inputStream (compressed bytes when compressing),
        /// compared with _contentLength to detect the end.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _totalBytesRead;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        /// <summary>
        /// Read takes its header-building branch while this reads true; otherwise it returns
        /// header-less body messages.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FirstResetProperty _firstResponse = new FirstResetProperty();

        /// <summary>
        /// Serializes Read calls so the counters, the framing flags and IsCompleted change
        /// together.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _readLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        /// <summary>
        /// All public constructors funnel here. A compressor and an explicit content encoding
        /// exclude each other: with a compressor the encoding name comes from the compressor and
        /// must be non-empty; without one the given encoding is only reported in the header.
        /// </summary>
        private ChunkedHttpResponseMessageFactory(Stream inputStream, ICompressor compressor, string contentEncoding, bool leaveOpen)
        {
            inputStream.ThrowIfNull(nameof(inputStream));

            if (compressor == null)
            {
                _inputStream = inputStream;

                if (!_inputStream.CanRead)
                {
                    throw new ArgumentException("Stream does not support reading.", nameof(inputStream));
                }

                ContentEncoding = contentEncoding;
                _leaveOpen = leaveOpen;
            }
            else
            {
                if (string.IsNullOrEmpty(contentEncoding))
                {
                    // The wrapper receives leaveOpen itself, so it decides whether the caller's
                    // stream is closed when the wrapper is disposed.
                    _inputStream = new CompressedStream(inputStream, compressor, leaveOpen);
                    ContentEncoding = compressor.Name;

                    if (string.IsNullOrEmpty(ContentEncoding))
                    {
                        throw new ArgumentException("Name of compression algorithm cannot be null or empty.", nameof(compressor));
                    }
                }
                else
                {
                    throw new ArgumentException("Content encoding must not be set when a compressor is specified.", nameof(contentEncoding));
                }
            }
        }

        public ChunkedHttpResponseMessageFactory(Stream inputStream, ICompressor compressor, bool leaveOpen) : this(inputStream, compressor, null, leaveOpen)
        {
            // Do nothing.
        }

        public ChunkedHttpResponseMessageFactory(Stream inputStream, ICompressor compressor) : this(inputStream, compressor, false)
        {
            // Do nothing.
        }

        public ChunkedHttpResponseMessageFactory(Stream inputStream, string contentEncoding, bool leaveOpen) : this(inputStream, null, contentEncoding, leaveOpen)
        {
            // Do nothing.
        }

        public ChunkedHttpResponseMessageFactory(Stream inputStream, string contentEncoding) : this(inputStream, contentEncoding, false)
        {
            // Do nothing.
        }

        public ChunkedHttpResponseMessageFactory(Stream inputStream, bool leaveOpen) : this(inputStream, null, null, leaveOpen)
        {
            // Do nothing.
        }

        public ChunkedHttpResponseMessageFactory(Stream inputStream) : this(inputStream, false)
        {
            // Do nothing.
        }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// True only after a compressor constructor, since only those install the wrapper.
        /// </summary>
        public bool UseCompressor => _inputStream is CompressedStream;

        public string ContentEncoding { get; }

        /// <summary>
        /// Used when count is int.MaxValue, so the whole remaining input becomes one array.
        /// </summary>
        private byte[] ReadAllBytes()
        {
            using (var stream = new MemoryStream())
            {
                _inputStream.CopyTo(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A single Stream.Read may return fewer bytes than asked, and the array is trimmed to the
        /// number actually read; CheckCompleted then treats that short read as the end of the body.
        /// </summary>
        private byte[] ReadBytes(int count)
        {
            if (count == int.MaxValue)
            {
                return ReadAllBytes();
            }
            else
            {
                var bytes = new byte[count];
                Array.Resize(ref bytes, _inputStream.Read(bytes, 0, count));
                return bytes;
            }
        }

        /// <summary>
        /// Under chunked framing wraps the bytes as hex size, CRLF, data, CRLF; otherwise returns
        /// them unchanged. For 26 bytes the result is "1A", CRLF, the 26 bytes, CRLF; for an empty
        /// array it is "0" and two CRLFs, the terminating chunk.
        /// </summary>
        private byte[] CreateChunk(byte[] bytes)
        {
            bytes.ThrowIfNull(nameof(bytes));

            if (_isChunked)
            {
                var length = bytes.Length;

                // Initial capacity covers up to 8 hex digits, both CRLFs and the data, so the
                // buffer need not grow.
                using (var stream = new MemoryStream(CapacityMaxLength + CapacityCarriageReturn + length))
                {
                    // leaveOpen true keeps the memory stream usable after the writer is disposed.
                    using (var writer = new StreamWriter(stream, HttpProtocol.DefaultEncoding, DefaultBufferSize, true))
                    {
                        writer.Write(length.ToString("X", CultureInfo.InvariantCulture));
                        writer.Write("\r\n");
                        // Flushing before the raw write keeps the size line ahead of the data in
                        // the stream.
                        writer.Flush();
                        stream.Write(bytes, 0, length);
                        // This CRLF is still buffered in the writer; disposing the writer at the
                        // end of its using block flushes it before ToArray runs.
                        writer.Write("\r\n");
                    }

                    return stream.ToArray();
                }
            }

            return bytes;
        }

        /// <summary>
        /// The body is done when the total read reaches the announced Content-Length or a read
        /// returned fewer bytes than requested.
        /// </summary>
        private bool CheckCompleted(int count, int length) => _totalBytesRead == _contentLength || (length < count);

        /// <summary>
        /// Chooses the framing from the first read. A short first read means the whole body is in
        /// hand, so its exact length is sent: count 4096 with 1000 bytes read gives Content-Length
        /// 1000. Otherwise a seekable stream supplies Length, and otherwise chunked encoding is
        /// used. Read inspects Content-Length and Transfer-Encoding in whatever an override
        /// returns.
        /// </summary>
        protected virtual HttpResponseHeaders CreateResponseHeaders(int count, int length)
        {
            var headers = new HttpResponseHeaders();

            if (!string.IsNullOrEmpty(ContentEncoding))
            {
                headers.Add("Content-Encoding", ContentEncoding);
            }

            if (length < count)
            {
                headers.Add("Content-Length", length.ToString(CultureInfo.InvariantCulture));
            }
            else if (_inputStream.CanSeek)
            {
                headers.Add("Content-Length", _inputStream.Length.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                headers.Add("Transfer-Encoding", "chunked");
            }

            return headers;
        }

        public HttpResponseMessage Read(int count, Value next)
        {
            if (count <= 0)
            {
                // count 0 would read nothing and be taken as a finished body.
                throw new ArgumentOutOfRangeException(nameof(count), count, "Number must be non-negative and greater than zero.");
            }

            lock (_readLock)
            {
                // After the final message further calls fail instead of reading past the end.
                if (IsCompleted)
                {
                    throw new InvalidOperationException("Cannot read from a completed HTTP response message factory.");
                }

                var bytes = ReadBytes(count) ?? throw new InvalidOperationException("Byte array cannot be null.");
                var length = bytes.Length;

                _totalBytesRead += length;

                if (_firstResponse)
                {
                    var headers = CreateResponseHeaders(count, length) ?? throw new InvalidOperationException("HTTP response headers cannot be null.");

                    if (headers.TryGetValue("Content-Length", out string value))
                    {
                        // Parsed back from the header, so a Content-Length that an override sets
                        // also governs completion.
                        _contentLength = long.Parse(value, CultureInfo.InvariantCulture);
                    }

                    // Example with count 4096 and a seekable 10000-byte stream: Content-Length is
                    // 10000 and the first read gives 4096, so the body continues; later reads
                    // raise the total to 8192 and then 10000, which completes it.
                    if (CheckCompleted(count, length))
                    {
                        IsCompleted = true;
                        return new HttpResponseMessage(HttpStatusConstants.OK, headers, bytes);
                    }
                    else
                    {
                        // Whenever more data follows, next is required because it goes into the
                        // message.
                        next.ThrowIfNull(nameof(next));

                        // Chunked framing is taken from the header, so it also follows headers an
                        // override produced.
                        _isChunked = headers.TryGetValue("Transfer-Encoding", out value) && string.Equals(value, "chunked", StringComparison.OrdinalIgnoreCase);

                        return new HttpResponseMessage(HttpStatusConstants.OK, headers, CreateChunk(bytes), next);
                    }
                }
                else
                {
                    // Raw pieces stop at Content-Length or a short read; chunked pieces stop only
                    // at an empty read, whose CreateChunk result is the terminating zero-size
                    // chunk.
                    if (length == 0 || (!_isChunked && CheckCompleted(count, length)))
                    {
                        IsCompleted = true;
                    }
                    else
                    {
                        next.ThrowIfNull(nameof(next));
                    }

                    // The final message carries no next value.
                    return new HttpResponseMessage(CreateChunk(bytes), IsCompleted ? null : next);
                }
            }
        }

        /// <summary>
        /// ReadBytes copies the whole input, which is shorter than int.MaxValue, so this call
        /// returns the whole body with its exact Content-Length and completes at once; next is
        /// never needed.
        /// </summary>
        public HttpResponseMessage Read() => Read(int.MaxValue, null);

        protected virtual void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        // A CompressedStream is disposed even with leaveOpen because it was
                        // created here; it applies leaveOpen itself to the caller's stream.
                        if (!_leaveOpen || _inputStream is CompressedStream)
                        {
                            _inputStream.Dispose();
                        }
                    }

                    _isDisposed = true;
                }
            }
        }

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Read-only, forward-only stream that yields the compressed form of the input: the
        /// compressor writes into the in-memory _compressedStream, whose contents Read hands out
        /// block by block.
        /// </summary>
        private sealed class CompressedStream : Stream
        {
            /// <summary>
            /// 80 × 1024 = 81920 bytes of input are compressed per block.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const int DefaultCopyBufferSize = 80 * 1024;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly byte[] _buffer = new byte[DefaultCopyBufferSize];

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Stream _compressionStream;

            /// <summary>
            /// Holds only the compressed output of the latest block; cleared before each new block.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Stream _compressedStream = new MemoryStream();

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Stream _inputStream;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _leaveOpen;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;

            /// <summary>
            /// Set once an empty input read has finished the compressor; after that Compress
            /// returns false.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isFinished;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();

            public CompressedStream(Stream inputStream, ICompressor compressor, bool leaveOpen)
            {
                _inputStream = inputStream ?? throw new ArgumentNullException(nameof(inputStream));

                if (!_inputStream.CanRead)
                {
                    throw new ArgumentException("Stream does not support reading.", nameof(inputStream));
                }

                compressor.ThrowIfNull(nameof(compressor));

                // leaveOpen true keeps the memory stream readable after the compression stream is
                // disposed, which is when the last block and the trailer are written.
                _compressionStream = compressor.CreateCompressionStream(_compressedStream, CompressionMode.Compress, true) ?? throw new InvalidOperationException("Compression stream cannot be null.");
                _leaveOpen = leaveOpen;
            }

            public override bool CanRead => _inputStream.CanRead;

            public override bool CanSeek => false;

            public override bool CanWrite => false;

            public override long Length => throw new NotSupportedException("Compressed stream does not support getting the length.");

            public override long Position
            {
                get => throw new NotSupportedException("Compressed stream does not support getting the position.");
                set => throw new NotSupportedException("Compressed stream does not support setting the position.");
            }

            /// <summary>
            /// Reads up to 80 KB of input and compresses it into the cleared buffer, returning
            /// false once the input is exhausted and the compression finished.
            /// </summary>
            private bool Compress()
            {
                var bytesRead = _inputStream.Read(_buffer, 0, _buffer.Length);

                // The first empty read still runs once to finish the compressor and emit the
                // trailer; any empty read after that signals that nothing is left.
                if (bytesRead > 0 || !_isFinished)
                {
                    // Clearing is safe because Read calls Compress only after draining the
                    // previous block.
                    _compressedStream.SetLength(0);
                    _compressionStream.Write(_buffer, 0, bytesRead);
                    // Flushing pushes the compressed bytes of this block into the buffer so they
                    // can be read right away instead of held back; at the end of the input,
                    // disposing writes the last block and the trailer.
                    if (_isFinished = bytesRead == 0)
                    {
                        _compressionStream.Dispose();
                    }
                    else
                    {
                        _compressionStream.Flush();
                    }

                    // Rewinds so Read takes the new block from its start.
                    _compressedStream.Position = 0;
                    return true;
                }

                return false;
            }

            public override void Flush() => _compressionStream.Flush();

            /// <summary>
            /// Fills the caller's buffer across as many blocks as needed, stopping when count is
            /// met or the input is exhausted. Example: count 4096 with 1500 bytes left in the
            /// current block takes those 1500, then 2596 more from later blocks; surplus bytes stay
            /// for the next call.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                var position = offset;

                do
                {
                    // A memory stream returns fewer than count bytes only when the block is used
                    // up, and that is when the loop compresses the next block.
                    var compressedByteRead = _compressedStream.Read(buffer, offset, count);

                    if (compressedByteRead > 0)
                    {
                        offset += compressedByteRead;
                        count -= compressedByteRead;
                    }
                }
                while (count > 0 && Compress());

                // Bytes written since the starting offset; 0 once everything has been read.
                return offset - position;
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotImplementedException("Compressed stream does not support seeking.");

            public override void SetLength(long value) => throw new NotImplementedException("Compressed stream does not support setting the length.");

            public override void Write(byte[] buffer, int offset, int count) => throw new NotImplementedException("Compressed stream does not support writing.");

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
                                // The finally block still releases the input when disposing the
                                // compressor throws.
                                _compressionStream.Dispose();
                            }
                            finally
                            {
                                if (!_leaveOpen)
                                {
                                    _inputStream.Dispose();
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
