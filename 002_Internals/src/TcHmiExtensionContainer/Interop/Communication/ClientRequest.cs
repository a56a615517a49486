/*
 * Represents an outgoing request for the socket layer's IRequest contract: an id, an optional
 * context and a command, stored together in a RequestData struct. The text to send comes from the
 * serializer delegate through ToString, which IRequest.Data calls on every access. Context and
 * Command wrap struct copies, so changing a returned command, such as its return value, does not
 * alter this request.
 */
using System;
using System.Diagnostics;

using PluginWebSocket.Communication;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    [DebuggerDisplay("{GetType()}")]
    public class ClientRequest : IRequest<UInt32, String>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly RequestData _requestData;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Boolean _responseRequired;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<RequestData, String> _serializeRequest;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TimeSpan _timeout;

        internal ClientRequest(Func<RequestData, String> serializeRequest, UInt32 id, ClientCommand command, ClientContext context, Boolean responseRequired, TimeSpan timeout)
        {
            _serializeRequest = serializeRequest ?? throw new ArgumentNullException("serializeRequest");

            command.ThrowIfNull("command");

            _requestData = new RequestData()
            {
                _id = id,
                _context = context?.ContextData,
                _command = command.CommandData
            };

            _responseRequired = responseRequired;
            // The timeout is kept only when a response is expected; otherwise it stays
            // TimeSpan.Zero.
            if (_responseRequired)
                _timeout = timeout;
        }

        /// <summary>
        /// Accepts a null serializer, as ClientResponse passes; ToString then yields an empty
        /// string. The response flag and timeout keep their defaults, false and zero.
        /// </summary>
        internal ClientRequest(Func<RequestData, String> serializeRequest, RequestData data)
        {
            _serializeRequest = serializeRequest;
            _requestData = data;
        }

        public ClientContext Context
        {
            get
            {
                var data_context = _requestData._context;
                if (!data_context.HasValue)
                    return null;

                return new ClientContext(data_context.Value);
            }
        }

        public ClientCommand Command
        {
            get
            {
                var data_command = _requestData._command;
                if (!data_command.HasValue)
                    return null;

                return new ClientCommand(data_command.Value);
            }
        }

        public UInt32 Id => _requestData._id;

        String IRequest<UInt32, String>.Data => ToString();

        /// <summary>
        /// These are fixed values: no send exception is reported, and retry is off for every client
        /// request.
        /// </summary>
        Exception IRequest<UInt32, String>.SendException => null;

        Boolean IRequest<UInt32, String>.ResponseRequired => _responseRequired;

        TimeSpan IRequest<UInt32, String>.Timeout => _timeout;

        Boolean IRequest<UInt32, String>.Retry => false;

        public override String ToString()
        {
            if (_serializeRequest != null)
                return _serializeRequest(_requestData);

            return String.Empty;
        }
    }
}
