/*
 * Implements the backup hooks with files. Each output is a StreamWriter opened on the path from
 * RetrievePath, overwriting any existing file. Names are full file paths taken from the writer's
 * FileStream. Backups are made with File.Move and removed with File.Delete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Internals.Streams.Readers {
    internal abstract class AsyncFileBackupStreamReader : AsyncBackupStreamReader< String > {

        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly Encoding _encoding;

        public AsyncFileBackupStreamReader(Stream stream, Encoding encoding, Int32 maxBackups, Int32 maxLength) : base( stream, encoding, maxBackups, maxLength ) {
            _encoding = encoding ?? throw new ArgumentNullException( nameof(encoding) );
        }

        public AsyncFileBackupStreamReader(Stream stream, Encoding encoding, Int32 maxBackups) : this( stream, encoding, maxBackups, InfiniteLenght ) { }

        protected abstract String RetrievePath();

        /// <summary>
        /// AutoFlush pushes each WriteLine to the file, so the BaseStream.Length used by the size
        /// check reflects everything written.
        /// </summary>
        protected sealed override StreamWriter CreateStreamWriter() {
            return new StreamWriter( RetrievePath(), false, _encoding ) {
                AutoFlush = true
            };
        }

        protected sealed override String RetrieveName(StreamWriter streamWriter) {
            if ( streamWriter == null ) {
                throw new ArgumentNullException( nameof(streamWriter) );
            }

            // A base stream that is not a FileStream fails this cast with InvalidCastException.
            var fileStream = (FileStream) streamWriter.BaseStream;
            if ( fileStream == null ) {
                throw new InvalidOperationException( $"Underlying stream of type '{typeof(FileStream)}' cannot be null." );
            }

            return fileStream.Name;
        }

        protected sealed override String RetrieveBackup(String name) {
            // Example: for "log.txt" with Count 1 this gives "log.backup-1.txt"; with Count 2 it
            // gives "log.backup-2.txt".
            return Path.ChangeExtension( name, $".backup-{Count}{Path.GetExtension( name )}" );
        }

        protected sealed override void DeleteBackup(String name) {
            if ( String.IsNullOrEmpty( name ) ) {
                throw new ArgumentNullException( nameof(name) );
            }

            File.Delete( name );
        }

        protected sealed override void CreateBackup(String name, String backup) {
            if ( String.IsNullOrEmpty( name ) ) {
                throw new ArgumentNullException( nameof(name) );
            }
            if ( String.IsNullOrEmpty( backup ) ) {
                throw new ArgumentNullException( nameof(backup) );
            }

            // File.Move throws if the target exists. In the rotation order the target has just
            // been deleted or moved away before this call.
            File.Move( name, backup );
        }

    }
}
