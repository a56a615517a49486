/*
 * Wraps a stream for writing only, in one of two modes. In pass-through mode, writes go straight
 * to the wrapped stream. In ring-buffer mode, the current position is recorded as a window start,
 * and writes wrap back to that start once _maxLength bytes past it are filled, so the wrapped
 * stream must accept Position assignments. Every write and every mode switch runs under
 * _writeLock, so a mode change never splits a write. Disposal is guarded separately and disposes
 * the wrapped stream at most once.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Internals.Memory
{
    internal sealed class RingBufferedStream : Stream
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long _maxLength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Stream _stream;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _writeLock = new object();

        /// <summary>
        /// Start of the ring window. It is null exactly when the mode is None, and BufferMode is
        /// derived from it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long? _minPosition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        public RingBufferedStream(Stream stream, int maxLength)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _maxLength = maxLength >= 0 ? maxLength
                                        : throw new ArgumentOutOfRangeException(nameof(maxLength), maxLength, "Maximum length must not be less than zero.");
        }

        private long MinPosition
        {
            get
            {
                return _minPosition ?? 0L;
            }
        }

        /// <summary>
        /// Bytes between the window start and the wrapped stream's current position.
        /// </summary>
        private long OffsetPosition
        {
            get
            {
                return Position - MinPosition;
            }
        }

        public BufferMode BufferMode
        {
            get
            {
                return _minPosition is null ? BufferMode.None : BufferMode.RingBuffer;
            }
            set
            {
                lock (_writeLock)
                {
                    switch (value)
                    {
                        case BufferMode.None:
                            _minPosition = null;
                            break;
                        case BufferMode.RingBuffer:
                            // Setting RingBuffer again while already in that mode moves the window
                            // start to the current position.
                            _minPosition = Position;
                            break;
                        default:
                            throw new InvalidOperationException("Unknown buffer mode.");
                    }
                }
            }
        }

        /// <summary>
        /// Copies a segment into a new array that starts at index zero, so the wrapped stream is
        /// always written from offset 0.
        /// </summary>
        private static T[] Slice<T>(T[] array, long index, long length)
        {
            T[] destination = new T[length];
            Array.Copy(array, index, destination, destinationIndex: 0L, length);
            return destination;
        }

        /// <summary>
        /// Worked case: maxLength 10, window start 100, position 106, count 7. Then remaining is 4,
        /// so 4 bytes fill 106 to 109. Position resets to 100, and the recursion writes the other 3
        /// bytes at 100 to 102. With _maxLength 0, data written in ring mode is discarded.
        /// </summary>
        private void WriteRingBuffer(byte[] buffer, int offset, int count)
        {
            if (_maxLength > 0L)
            {
                long remainingLength = _maxLength - OffsetPosition;

                if (remainingLength > 0L)
                {
                    // The inner comparison ensures count exceeds remaining, so remainingLength
                    // fits in an int and the slice lengths are valid.
                    if (count > remainingLength)
                    {
                        byte[] remainingBuffer = Slice(buffer, offset, remainingLength);
                        _stream.Write(remainingBuffer, 0, remainingBuffer.Length);

                        _stream.Position = MinPosition;
                        byte[] overlappingBuffer = Slice(buffer, offset + remainingLength, count - remainingLength);
                        WriteRingBuffer(overlappingBuffer, 0, overlappingBuffer.Length);
                    }
                    else
                    {
                        _stream.Write(buffer, offset, count);
                    }
                }
                else
                {
                    // The position is at or past the window end, for example exactly 110 in the
                    // case above. It rewinds to the window start, and the same data is then
                    // written by the recursive call.
                    _stream.Position = MinPosition;
                    WriteRingBuffer(buffer, offset, count);
                }
            }
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => _stream.CanWrite;

        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            // The position is owned by the ring logic, which sets it on the wrapped stream
            // directly.
            set => throw new NotSupportedException("Ring-buffered stream does not support setting the position.");
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Ring-buffered stream does not support reading.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Ring-buffered stream does not support seeking.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("Ring-buffered stream does not support setting the length.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_writeLock)
            {
                switch (BufferMode)
                {
                    case BufferMode.None:
                        _stream.Write(buffer, offset, count);
                        break;
                    case BufferMode.RingBuffer:
                        WriteRingBuffer(buffer, offset, count);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown buffer mode.");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose call finds _isDisposed set and does nothing.
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    // The wrapped stream is disposed only on an explicit Dispose, not from a
                    // finalizer path.
                    if (disposing)
                    {
                        _stream.Dispose();
                    }

                    _isDisposed = true;
                    base.Dispose(disposing);
                }
            }
        }
    }
}
