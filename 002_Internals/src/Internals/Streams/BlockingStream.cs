/*
 * Turns writes into whole byte-array messages passed through a BlockingCollection. Write appends
 * to an in-memory buffer under _bufferLock. Flush takes everything buffered as one array and adds
 * it to the collection. Read takes one array, blocking until one exists, and hands it out over as
 * many calls as needed. Once the array is used up, Read marks the read as completed so a later
 * Read returns 0. Dispose cancels the shared token so any blocked Take or Add returns, then takes
 * both collection locks before disposing the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Internals.Synchronization.Properties;

namespace Internals.Streams {
    internal class BlockingStream : Stream {

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const Int32 ZeroLength = 0;

        /// <summary>
        /// Set by Read when a taken array has been fully handed out; Read returns 0 while this
        /// reads as true.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly AutoResetProperty< Boolean > _readCompleted = new AutoResetProperty< Boolean >( false );

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _bufferLock = new Object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly MemoryStream _buffer = new MemoryStream();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _collectionAddLock = new Object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _collectionTakeLock = new Object();

        /// <summary>
        /// Supplied by the caller or created here; each Flush adds one array and each refill in
        /// Read takes one.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly BlockingCollection< Byte[] > _collection;

        /// <summary>
        /// Cancelled in Dispose so that Take and Add calls blocked on the collection wake up and
        /// stop.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly CancellationToken _cancellationToken;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _bytesLock = new Object();

        /// <summary>
        /// The array currently being read, with _offset marking the first byte not yet returned;
        /// null means the next Read must take a new array.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Byte[] _bytes;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Int32 _offset;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _isDisposedLock = new Object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Boolean _isDisposed;

        public override Boolean CanRead {
            get {
                return true;
            }
        }

        public override Boolean CanSeek {
            get {
                return false;
            }
        }

        public override Boolean CanWrite {
            get {
                return true;
            }
        }

        public override Int64 Length {
            get {
                throw new NotSupportedException();
            }
        }

        public override Int64 Position {
            get {
                throw new NotSupportedException();
            }
            set {
                throw new NotSupportedException();
            }
        }

        public BlockingStream(BlockingCollection< Byte[] > collection) {
            _collection = collection ?? throw new ArgumentNullException( nameof(collection) );
            // The token is cached because the source is disposed in Dispose, and reading Token
            // from a disposed source throws.
            _cancellationToken = _cancellationTokenSource.Token;
        }

        public BlockingStream() : this( new BlockingCollection< Byte[] >() ) { }

        /// <summary>
        /// The copy and the clear happen under one lock, so a concurrent Write lands either in this
        /// array or in the next one, never between the copy and the clear.
        /// </summary>
        private Byte[] ResetBuffer() {
            lock ( _bufferLock ) {
                var bytes = _buffer.ToArray();
                _buffer.SetLength( 0 );
                return bytes;
            }
        }

        /// <summary>
        /// An empty buffer still adds a zero-length array; a Read that takes it returns 0 and marks
        /// the read completed.
        /// </summary>
        public override void Flush() {
            var bytes = ResetBuffer();
            lock ( _collectionAddLock ) {
                // After Dispose has cancelled, nothing more is added. A cancellation raised by
                // this stream's own token is swallowed; one from any other token is rethrown.
                if ( !_cancellationTokenSource.IsCancellationRequested ) {
                    try {
                        _collection.Add( bytes, _cancellationToken );
                    } catch ( OperationCanceledException exception ) {
                        if ( exception.CancellationToken != _cancellationToken ) {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lock order is _bytesLock then _collectionTakeLock, so only one reader at a time holds or
        /// refills the current array.
        /// </summary>
        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count) {
            if ( _readCompleted ) {
                return ZeroLength;
            }

            lock ( _bytesLock ) {
                if ( _bytes == null ) {
                    lock ( _collectionTakeLock ) {
                        // Once disposal has started, Read returns 0 instead of blocking on a
                        // collection about to be disposed.
                        if ( _cancellationTokenSource.IsCancellationRequested ) {
                            return ZeroLength;
                        }
                        try {
                            _bytes = _collection.Take( _cancellationToken );
                        } catch ( OperationCanceledException exception ) {
                            if ( exception.CancellationToken == _cancellationToken ) {
                                return ZeroLength;
                            }
                            throw;
                        }
                    }
                }

                // Example: a 10-byte array read with count 4 returns 4, then 4, then 2, with
                // _offset going 0, 4, 8. The third read empties the array, clearing it and setting
                // _readCompleted.
                var currentLength = _bytes.Length - _offset;
                var newLength = Math.Min( currentLength, count );
                Array.Copy( _bytes, _offset, buffer, offset, newLength );
                if ( currentLength == newLength ) {
                    _bytes = null;
                    _offset = 0;
                    _readCompleted.SetValue( true );
                } else {
                    _offset += newLength;
                }

                return newLength;
            }
        }

        public override Int64 Seek(Int64 offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(Int64 value) {
            throw new NotSupportedException();
        }

        public override void Write(Byte[] buffer, Int32 offset, Int32 count) {
            lock ( _bufferLock ) {
                _buffer.Write( buffer, offset, count );
            }
        }

        /// <summary>
        /// Order matters. The buffer goes first, then the token is cancelled so that a Take in Read
        /// or an Add in Flush lets go of its lock. Holding both collection locks then guarantees no
        /// Add or Take is running when the collection is disposed.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            lock ( _isDisposedLock ) {
                if ( !_isDisposed ) {
                    if ( disposing ) {
                        lock ( _bufferLock ) {
                            _buffer.Dispose();
                        }

                        _cancellationTokenSource.Cancel();
                        lock ( _collectionAddLock ) {
                            lock ( _collectionTakeLock ) {
                                _collection.Dispose();
                            }
                        }

                        _cancellationTokenSource.Dispose();
                    }

                    lock ( _bytesLock ) {
                        _bytes = null;
                    }

                    _isDisposed = true;
                    base.Dispose( disposing );
                }
            }
        }

    }
}
