/*
 * Builds a client object for each WebSocket handed to ConnectClient. A writer is obtained through
 * the CreateWriter event. The abstract CreateClient receives the socket and that writer.
 * ClientConnected is then raised with the finished client.
 */
using System;
using System.IO;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Events;
using Internals.Events.Extensions;

namespace PluginWebSocket.Servers.Base
{
    public abstract class NWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket, TWebSocketClient> : WebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket>, INWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocketClient>
        where TConfiguration : IConfiguration
        where TRequest : IRequest<TConnection>
        where TConnection : IConnection<TWebSocket>
    {
        public event EventHandler<ClientConnectedEventArgs<TWebSocketClient>> ClientConnected;

        /// <summary>
        /// Unlike a normal event, this one returns a value. ConnectClient collects it with the
        /// Return extension.
        /// </summary>
        public event Func<object, CreateWriterEventArgs<TWebSocket>, TextWriter> CreateWriter;

        protected NWebSocketServer(IListener<TConfiguration, TRequest> listener) : base(listener)
        {
        }

        protected abstract TWebSocketClient CreateClient(TWebSocket webSocket, TextWriter writer);

        protected TWebSocketClient ConnectClient(TWebSocket webSocket)
        {
            // The writer is requested before the client exists, so CreateWriter handlers see only
            // the socket, wrapped in CreateWriterEventArgs.
            TWebSocketClient client = CreateClient(webSocket, CreateWriter.Return(this, new CreateWriterEventArgs<TWebSocket>(webSocket)));
            // Raised only after CreateClient succeeds, and only when subscribers exist.
            ClientConnected?.Invoke(this, new ClientConnectedEventArgs<TWebSocketClient>(client));

            return client;
        }
    }
}
