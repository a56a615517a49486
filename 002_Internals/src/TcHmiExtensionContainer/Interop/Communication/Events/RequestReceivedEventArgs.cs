/*
 * Event data that carries the received ClientRequest, set once at construction.
 */
using System;

namespace TcHmiExtensionContainer.Interop.Communication.Events
{
    public sealed class RequestReceivedEventArgs : EventArgs
    {
        internal RequestReceivedEventArgs(ClientRequest request)
        {
            Request = request;
        }

        public ClientRequest Request { get; }
    }
}
