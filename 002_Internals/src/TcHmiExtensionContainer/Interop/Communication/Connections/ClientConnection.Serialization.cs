using System;

using Newtonsoft.Json;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication.Connections
{
    public sealed partial class ClientConnection
    {
        /// <summary>
        /// Writes a request or a response with the converter for its data, so a response carries
        /// the fields of its request in the same JSON object.
        /// </summary>
        private void SerializeRequestOrResponse<T>(T data, JsonWriter writer)
        {
            switch (data)
            {
                case RequestData requestData:
                    _requestDataConverter.WriteJsonGeneric(writer, requestData, _jsonSerializer);
                    break;
                case ResponseData responseData:
                    _responseDataConverter.WriteJsonGeneric(writer, responseData, _jsonSerializer);
                    break;
                default:
                    throw new ArgumentException($"Cannot serialize an instance of type '{typeof(T)}'.", nameof(data));
            }
        }
    }
}
