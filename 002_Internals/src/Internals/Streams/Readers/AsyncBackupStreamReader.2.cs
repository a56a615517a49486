/*
 * Writes each chunk to a writer supplied by a subclass. It rolls over to a new writer when the
 * next chunk would push the output past MaxLength. Up to _maxBackups earlier outputs are kept as
 * backups through the subclass's naming, moving and deleting hooks. _names holds the live output's
 * name first, followed by backup names in creation order. The critical section keeps Dispose from
 * closing the writer while a chunk is being written. Dispose sets _disposeStarted so later writes
 * return false.
 */
using Internals.Synchronization;
using Internals.Synchronization.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Internals.Streams.Readers {
    internal abstract class AsyncBackupStreamReader< T > : AsyncBackupStreamReader {

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private const Int32 CollectionEmpty = default;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Object _isDisposedLock = new Object();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Int32 _maxBackups;

        /// <summary>
        /// Null when _maxBackups is 0, in which case Count reports 0 and rollovers just close the
        /// old writer.
        /// </summary>
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly ICollection< T > _names;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly CriticalSection _criticalSection = new CriticalSection();

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private StreamWriter _streamWriter;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Boolean _disposeStarted;

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private Boolean _isDisposed;

        protected Int32 Count {
            get {
                if ( _names != null ) {
                    return _names.Count;
                }

                return CollectionEmpty;
            }
        }

        protected AsyncBackupStreamReader(Stream stream, Encoding encoding, Int32 maxBackups, Int32 maxLength) : base( stream, encoding, maxLength ) {
            if ( maxBackups < default( Int32 ) ) {
                throw new ArgumentOutOfRangeException( nameof(maxBackups), maxBackups, "Maximum number of backups must not be less than zero." );
            }

            _maxBackups = maxBackups;
            if ( _maxBackups > 0 ) {
                // Capacity _maxBackups + 1 holds the live name plus one entry per backup.
                _names = new List< T >( _maxBackups + 1 );
            }
        }

        protected AsyncBackupStreamReader(Stream stream, Encoding encoding, Int32 maxBackups) : this( stream, encoding, maxBackups, InfiniteLenght ) { }

        /// <summary>
        /// Chunk length is counted in characters against the stream's length. A MaxLength of -1
        /// means this never reports true. Example: MaxLength 100, stream at 95, chunk of 10 gives
        /// 105 &gt; 100, so the writer rolls over.
        /// </summary>
        private Boolean ReachedMaxLength(Stream stream, Int32 length) {
            return MaxLength > 0 && (stream == null || stream.Length + length > MaxLength);
        }

        /// <summary>
        /// The writer is disposed even if RetrieveName throws.
        /// </summary>
        private T RetrieveNameAndDispose() {
            try {
                return RetrieveName( _streamWriter );
            } finally {
                _streamWriter.Dispose();
            }
        }

        protected abstract StreamWriter CreateStreamWriter();

        protected abstract T RetrieveName(StreamWriter streamWriter);

        protected abstract T RetrieveBackup(T name);

        protected abstract void DeleteBackup(T name);

        protected abstract void CreateBackup(T name, T backup);

        /// <summary>
        /// Returning false tells the caller to stop passing chunks of the current message. An empty
        /// chunk skips the writer and only reports whether disposal has started.
        /// </summary>
        protected sealed override Boolean WriteChunk(String chunk) {
            if ( !String.IsNullOrEmpty( chunk ) ) {
                using ( new CriticalSection.ScopedLock( _criticalSection ) ) {
                    if ( _disposeStarted ) {
                        return false;
                    }

                    // The first chunk finds no writer and just creates one; later chunks roll over
                    // only when ReachedMaxLength says so.
                    if ( _streamWriter == null || ReachedMaxLength( _streamWriter.BaseStream, chunk.Length ) ) {
                        if ( _streamWriter != null ) {
                            if ( _maxBackups > 0 ) {
                                // Trace with two backups and live name N. The first rollover lists
                                // N and B1. The second adds B2, giving [N, B1, B2], with B2 newer
                                // than B1. The third has count 3 > 2, so B1 is deleted, B2 moves
                                // to B1 and N moves to B2.
                                var count = _names.Count;
                                // Once the backup list is full, backups are walked oldest first: the
                                // oldest backup is deleted and each newer name moves into the slot
                                // of the one before it, the live name last.
                                if ( count > _maxBackups ) {
                                    _streamWriter.Dispose();
                                    var reset = new FirstResetProperty();
                                    T backup = default;
                                    foreach ( var name in _names.Skip( 1 ).Concat( _names.Take( 1 ) ) ) {
                                        if ( reset ) {
                                            DeleteBackup( name );
                                        } else {
                                            CreateBackup( name, backup );
                                        }

                                        backup = name;
                                    }
                                } else {
                                    var name = RetrieveNameAndDispose();
                                    // The live name is listed only on the first rollover; later
                                    // ones reuse that first entry.
                                    if ( count == CollectionEmpty ) {
                                        _names.Add( name );
                                    }

                                    // RetrieveBackup runs after the live name is listed, so a
                                    // subclass reading Count sees the number of backups this call
                                    // will create.
                                    var backup = RetrieveBackup( name );
                                    _names.Add( backup );
                                    CreateBackup( name, backup );
                                }
                            } else {
                                _streamWriter.Dispose();
                            }
                        }

                        // A null writer from the subclass is rejected here rather than failing on
                        // the WriteLine below.
                        _streamWriter = CreateStreamWriter();
                        if ( _streamWriter == null ) {
                            throw new InvalidOperationException( $"Instance of type '{GetType()}' must return an instance of type '{typeof(StreamWriter)}' that cannot be null." );
                        }
                    }

                    _streamWriter.WriteLine( chunk );
                }
            }

            return !_disposeStarted;
        }

        /// <summary>
        /// _disposeStarted is set before waiting, so a WriteChunk entering after that returns
        /// false. Waiting for the critical section lets a write in progress finish before the
        /// writer is disposed. On the finalizer path, managed objects are left alone.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            lock ( _isDisposedLock ) {
                if ( !_isDisposed ) {
                    _disposeStarted = true;
                    if ( disposing ) {
                        _criticalSection.WaitForUnlock();
                        _streamWriter?.Dispose();
                        base.Dispose( disposing );
                        _criticalSection.Dispose();
                    } else {
                        base.Dispose( disposing );
                    }

                    _isDisposed = true;
                }
            }
        }

    }
}
