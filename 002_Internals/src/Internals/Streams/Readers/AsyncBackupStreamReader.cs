/*
 * Checks a maximum chunk length and feeds every non-empty message from the base reader to
 * WriteChunk. When MaxLength is positive, each message is first cut with the Split extension by
 * MaxLength.
 */
using System;
using System.IO;
using System.Text;
using Internals.Standard.Extensions;

namespace Internals.Streams.Readers {
    internal abstract class AsyncBackupStreamReader : AsyncStreamReader {

        public const Int32 NullLenght = 0;
        public const Int32 InfiniteLenght = -1;

        protected Int32 MaxLength { get; }

        // Not started here, because the derived constructors still set their fields: the owner
        // calls Start once the reader is constructed.
        protected AsyncBackupStreamReader(Stream stream, Encoding encoding, Int32 maxLength) : base( stream, encoding, false ) {
            // Accepted values are any positive length or -1 for no limit. Example: 0 and -5 are
            // rejected, while -1 and 80 pass.
            if ( maxLength == NullLenght || (maxLength < NullLenght && maxLength != InfiniteLenght) ) {
                throw new ArgumentOutOfRangeException( nameof(maxLength), maxLength, $"The maximum length must be greater than zero or equal to {InfiniteLenght}." );
            }

            MaxLength = maxLength;
        }

        protected AsyncBackupStreamReader(Stream stream, Encoding encoding) : this( stream, encoding, InfiniteLenght ) { }

        protected abstract Boolean WriteChunk(String chunk);

        /// <summary>
        /// Always returns true, so the base reader keeps reading. A false from WriteChunk only
        /// drops the remaining chunks of the current message.
        /// </summary>
        protected sealed override Boolean ReadCompleted(String message) {
            if ( !String.IsNullOrEmpty( message ) ) {
                var lines = MaxLength > NullLenght ? message.Split( MaxLength ) : new[] {
                    message
                };

                foreach ( var line in lines ) {
                    if ( !String.IsNullOrEmpty( line ) && !WriteChunk( line ) ) {
                        break;
                    }
                }
            }

            return true;
        }

    }
}
