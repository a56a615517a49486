using System;
using TcHmiSrv.Core.Tools.Net.Http.Handlers;

namespace TcHmiSrv.Core.Tools.Net.Http.Managers
{
    /// <summary>
    /// Defines a type used to receive information about HTTP entity bodies and provide additional event data
    ///  for an event that deals with HTTP entity bodies.
    /// </summary>
    /// <typeparam name="THandler">The type of the HTTP request message handler that writes all the received data.</typeparam>
    public class DataWrittenEventArgs<THandler> : EventArgs where THandler : IChunkedHttpRequestMessageHandler
    {
        /// <summary>
        /// Only code in this assembly can raise the event, so the handler and byte count always
        /// come from the manager that owns the handler.
        /// </summary>
        internal DataWrittenEventArgs(THandler handler, int number)
        {
            Handler = handler;
            Number = number;
        }

        /// <summary>
        /// The HTTP request message handler that wrote all the received data.
        /// </summary>
        public THandler Handler { get; }

        /// <summary>
        /// The number of bytes written by the handler.
        /// </summary>
        public int Number { get; }
    }
}
