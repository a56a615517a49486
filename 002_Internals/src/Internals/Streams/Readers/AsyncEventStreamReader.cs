/*
 * Raises MessageRead for each block of text the base reader returns. Reading goes on unless a
 * handler sets ContinueRead to false, and with no handlers it goes on because ContinueRead starts
 * true. Both constructors pass false for start, so Start must be called, which lets handlers
 * subscribe first.
 */
using Internals.Streams.Events;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Internals.Streams.Readers {
    internal class AsyncEventStreamReader : AsyncStreamReader {

        public event EventHandler< MessageReadEventArgs > MessageRead;

        public AsyncEventStreamReader(Stream stream, Encoding encoding, TaskScheduler scheduler) : base( stream, encoding, scheduler, false ) { }

        public AsyncEventStreamReader(Stream stream, Encoding encoding) : base( stream, encoding, false ) { }

        protected sealed override Boolean ReadCompleted(String message) {
            var eventArgs = new MessageReadEventArgs( message );
            MessageRead?.Invoke( this, eventArgs );
            return eventArgs.ContinueRead;
        }

    }
}
