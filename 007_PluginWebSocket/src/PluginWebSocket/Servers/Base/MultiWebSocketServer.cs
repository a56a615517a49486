/*
 * Accepts every incoming request and turns each accepted WebSocket into a client via the inherited
 * ConnectClient. Before connecting, it checks that the server is not disposed. If that check or
 * client creation throws, the socket is disposed and the exception rethrown.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Common;
using Internals.Disposal;
using Internals.Synchronization.Tasks.Extensions;

namespace PluginWebSocket.Servers.Base
{
    public abstract class MultiWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket, TWebSocketClient> : NWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket, TWebSocketClient>
        where TConfiguration : IConfiguration
        where TRequest : IRequest<TConnection>
        where TConnection : IConnection<TWebSocket>
    {
        protected MultiWebSocketServer(IListener<TConfiguration, TRequest> listener) : base(listener)
        {
        }

        /// <summary>
        /// Sealed, so derived servers cannot filter requests. Every request gets the Accept and
        /// Continue flags without being inspected.
        /// </summary>
        protected sealed override RequestActions AcceptRequest(TRequest request)
        {
            return RequestActions.Accept | RequestActions.Continue;
        }

        protected sealed override async Task WebSocketAcceptedAsync(TWebSocket webSocket)
        {
            try
            {
                // The using disposes the check's Task once its result has been read.
                using (Task<bool> isDisposedTask = IsDisposedAsync())
                {
                    if (await isDisposedTask.GetAwaitable())
                        DisposeHelper.ThrowObjectDisposedException(GetType());

                    ConnectClient(webSocket);
                }
            }
            catch
            {
                if (webSocket is IAsyncDisposable asyncDisposable)
                    await asyncDisposable.DisposeAsync().GetAwaitable();
                else if (webSocket is IDisposable disposable)
                    disposable.Dispose();

                throw;
            }
        }
    }
}
