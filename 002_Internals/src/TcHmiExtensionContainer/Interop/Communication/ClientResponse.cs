/*
 * Builds the reply to a request: the original request data, or just its id, plus an error record,
 * serialized by its own delegate. It passes a null request serializer to ClientRequest and
 * re-implements IRequest only for ResponseRequired. IRequest.Data therefore still runs the base
 * member, which calls the overridden ToString and so emits the response serialization.
 */
using System;
using System.Diagnostics;

using PluginWebSocket.Communication;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    public sealed class ClientResponse : ClientRequest, IRequest<UInt32, String>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ResponseData _responseData;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<ResponseData, String> _serializeResponse;

        internal ClientResponse(Func<ResponseData, String> serializeResponse, ResponseData data) : base(null, data._request)
        {
            _serializeResponse = serializeResponse;
            _responseData = data;
        }

        internal ClientResponse(Func<ResponseData, String> serializeResponse, ClientRequest request, ClientError error, Boolean removeArguments) : this(serializeResponse, ClientResponse.CreateResponseData(request, error, removeArguments))
        {
        }

        internal ClientResponse(Func<ResponseData, String> serializeResponse, UInt32 id, ClientError error) : this(serializeResponse, ClientResponse.CreateResponseData(id, error))
        {
        }

        public ClientError Error
        {
            get
            {
                var data_error = _responseData._error;
                if (!data_error.HasValue)
                    return null;

                return new ClientError(data_error.GetValueOrDefault());
            }
        }

        /// <summary>
        /// This get-only auto-property is never set by any constructor, so the socket layer always
        /// sees false and never waits for a reply to a response.
        /// </summary>
        Boolean IRequest<UInt32, String>.ResponseRequired { get; }

        /// <summary>
        /// Copies the request's id, context and command into new RequestData; the request, its
        /// command and the error are required. With removeArguments, the arguments are cleared on
        /// the copy returned by request.Command, so the original request keeps them.
        /// </summary>
        private static ResponseData CreateResponseData(ClientRequest request, ClientError error, Boolean removeArguments)
        {
            request.ThrowIfNull("request");
            error.ThrowIfNull("error");

            var context = request.Context;
            var command = request.Command ?? throw new ArgumentException($"The request with ID '{request.Id}' does not contain a command.", "request");

            if (removeArguments)
                command.UpdateArguments(null);

            return new ResponseData()
            {
                _request = new RequestData()
                {
                    _id = request.Id,
                    _context = context?.ContextData,
                    _command = command.CommandData
                },
                _error = error.ErrorData
            };
        }

        /// <summary>
        /// Used when only an id is known: the reply carries the id and the error but no context or
        /// command.
        /// </summary>
        private static ResponseData CreateResponseData(UInt32 id, ClientError error)
        {
            error.ThrowIfNull("error");

            return new ResponseData()
            {
                _request = new RequestData()
                {
                    _id = id
                },
                _error = error.ErrorData
            };
        }

        public override String ToString() => _serializeResponse.Invoke(_responseData);
    }
}
