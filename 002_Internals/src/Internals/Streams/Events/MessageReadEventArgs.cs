/*
 * Carries one message to MessageRead handlers; a handler sets ContinueRead to false to stop
 * further reads.
 */
using System;

namespace Internals.Streams.Events {
    internal sealed class MessageReadEventArgs : EventArgs {

        public String Message { get; }

        public Boolean ContinueRead { get; set; } = true;

        public MessageReadEventArgs(String message) {
            Message = message;
        }

    }
}
