/*
 * Limits a WebSocket server to one connected client at a time, swapping or keeping it depending on
 * IsReusable. An auto-reset event gates incoming requests: AcceptRequest takes the signal, and it
 * is given back when the request is turned away, when the accepted socket has been handled, or
 * when acceptance fails. Accepted sockets replace the current Client under an async write lock.
 * DisposeAsync shares that lock with the accept path and disposes the client before marking the
 * server disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.WebSockets;
using System.Diagnostics;
using Internals.Disposal;
using Internals.Synchronization.Tasks.Extensions;
using Internals.Synchronization.Properties.Concurrent.Threading;
using PluginWebSocket.Servers.Base.Communication;
using PluginWebSocket.Servers.Common;
using Microsoft.VisualStudio.Threading;
using static Internals.Disposal.DisposeHelper;

namespace PluginWebSocket.Servers.Base
{
	public abstract class SingleWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket, TWebSocketClient> : NWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocket, TWebSocketClient>, ISingleWebSocketServer<TConfiguration, TRequest, TConnection, TWebSocketClient>
		where TConfiguration : IConfiguration
		where TRequest : IRequest<TConnection>
		where TConnection : IConnection<TWebSocket>
	{
		/// <summary>
		/// When true, a new request is accepted once the current client is no longer open. When
		/// false, any existing client, open or not, causes later requests to be passed on without
		/// Accept.
		/// </summary>
		public bool IsReusable { get; set; }

		public TWebSocketClient Client { get; private set; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly AsyncReaderWriterLock _clientLock;

		protected abstract bool IsClientOpen(TWebSocketClient client);


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly JoinableTaskContext _context = new JoinableTaskContext();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly AsyncAdvancedThreadSafeProperty<bool> _isDisposed = new AsyncAdvancedThreadSafeProperty<bool>(false);


		/// <summary>
		/// Starts signaled so the first request is not blocked. Only one acceptance can be in
		/// progress at a time, because the signal is consumed until that acceptance finishes.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly AutoResetEvent _webSocketAcceptEvent = new AutoResetEvent(true);

		/// <summary>
		/// Gives the gate signal back; throws if the event cannot be set.
		/// </summary>
		private void WebSocketAccepted()
		{
			if (!_webSocketAcceptEvent.Set())
			{
				throw new InvalidOperationException("Cannot accept further WebSocket requests.");
			}
		}


		protected SingleWebSocketServer(IListener<TConfiguration, TRequest> listener) : base(listener)
		{
			_clientLock = new AsyncReaderWriterLock(_context);
		}

		protected sealed override RequestActions AcceptRequest(TRequest request)
		{
			// Waits with no timeout until the previous acceptance has released the gate.
			if (!_webSocketAcceptEvent.WaitOne())
			{
				throw new InvalidOperationException("WebSocket has not been accepted.");
			}

			var client = Client;

			// For example, with IsReusable true and a closed client, the request is accepted. With
			// IsReusable false and any client set, it falls through to plain Continue.
			if (client == null || IsReusable && !IsClientOpen(client))
			{
				return RequestActions.Accept | RequestActions.Continue;
			}

			// No socket will follow a rejected request, so the gate is released here rather than
			// in WebSocketAcceptedAsync.
			WebSocketAccepted();
			return RequestActions.Continue;
		}

		protected sealed override async Task WebSocketAcceptedAsync(TWebSocket webSocket)
		{
			try
			{
				await using (await _clientLock.WriteLockAsync())
				{
					if (await IsDisposedAsync().ConfigureAwait(false))
					{
						ThrowObjectDisposedException(GetType());
					}

					// The previous client is disposed before it is replaced.
					if (Client != null)
					{
						if (Client is IAsyncDisposable asyncClient)
						{
							await asyncClient.DisposeAsync().ConfigureAwait(false);
						}
						else
						{
							(Client as IDisposable)?.Dispose();
						}
					}

					Client = ConnectClient(webSocket);
				}
			}
			catch (Exception)
			{
				// A socket that never became the Client is disposed here, and then the exception
				// is rethrown.
				if (webSocket is IAsyncDisposable asyncWebSocket)
				{
					await asyncWebSocket.DisposeAsync().ConfigureAwait(false);
				}
				else
				{
					(webSocket as IDisposable)?.Dispose();
				}

				throw;
			}
			finally
			{
				// Runs on success and on failure, so a later AcceptRequest never waits forever.
				WebSocketAccepted();
			}
		}

		protected sealed override void AcceptRequestFailed(TRequest request)
		{
			WebSocketAccepted();
		}

		private Task<bool> IsDisposedAsync()
		{
			return _isDisposed.GetSafeValueAsync();
		}


		protected override async ValueTask DisposeAsync(bool disposing)
		{
			// Holding this lock on the flag lets only the first call do the disposal work; later
			// calls find the flag set and do nothing.
			await using (await _isDisposed.ValueLock.UpgradeableReadLockAsync())
			{
				if (!_isDisposed.UnsafeValue)
				{
					if (disposing)
					{
						if (_clientLock.IsWriteLockHeld)
						{
							throw new InvalidOperationException("Cannot dispose the WebSocket server while a WebSocket client is connecting.");
						}

						await using (await _clientLock.UpgradeableReadLockAsync())
						{
							if (Client != null)
							{
								// Upgrades to a write lock only when there is a client to dispose.
								await using (await _clientLock.WriteLockAsync())
								{
									if (Client is IAsyncDisposable asyncClient)
									{
										await asyncClient.DisposeAsync().ConfigureAwait(false);
									}
									else
									{
										(Client as IDisposable)?.Dispose();
									}
								}
							}

							await _isDisposed.SetSafeValueAsync(true).ConfigureAwait(false);
						}
					}
					else
					{
						// On the non-disposing path only the flag is set, and Client is left
						// untouched.
						await _isDisposed.SetSafeValueAsync(true).ConfigureAwait(false);
					}


					await base.DisposeAsync(disposing).ConfigureAwait(false);
				}
			}
		}
	}
}
