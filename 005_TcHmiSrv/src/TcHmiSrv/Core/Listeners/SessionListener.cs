/*
 * Exposes six session hooks, each as a sync event and an async event, for twelve public events in
 * all: login, logout, WebSocket creation and closing, and session creation and closing. An
 * explicit IExternalCaller or IAsyncExternalCaller call selects one hook by its string identifier
 * and casts the EventArgs to that hook's type. All twelve events share the base class's single
 * handler list. The listener is therefore registered with the host when the first handler of any
 * event is added, and unregistered only when the last handler of all of them is removed.
 */
using System;
using System.Threading.Tasks;
using Internals.Events.Extensions;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.Listeners.SessionListenerEventArgs;

namespace TcHmiSrv.Core.Listeners
{
	public sealed class SessionListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
	{
		public SessionListener()
			: base()
		{
		}

		public override ListenerType Type
		{
			get
			{
				return ListenerType.Session;
			}
		}

		/// <summary>
		/// Identifiers are matched exactly and case-sensitively, as a switch on string does; any
		/// other string, or null, falls to the default and throws ArgumentException.
		/// </summary>
		Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnLogin":
					// A mismatched EventArgs, such as OnLogoutEventArgs passed with "OnLogin",
					// fails here with InvalidCastException.
					return this.OnLoginAsyncCore.InvokeAsync(this, (OnLoginEventArgs)e);

				case "OnLogout":
					return this.OnLogoutAsyncCore.InvokeAsync(this, (OnLogoutEventArgs)e);

				case "OnCreateWebSocket":
					return this.OnCreateWebSocketAsyncCore.InvokeAsync(this, (OnCreateWebSocketEventArgs)e);

				case "OnCloseWebSocket":
					return this.OnCloseWebSocketAsyncCore.InvokeAsync(this, (OnCloseWebSocketEventArgs)e);

				case "OnCreateSession":
					return this.OnCreateSessionAsyncCore.InvokeAsync(this, (OnCreateSessionEventArgs)e);

				case "OnCloseSession":
					return this.OnCloseSessionAsyncCore.InvokeAsync(this, (OnCloseSessionEventArgs)e);

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		/// <summary>
		/// Sync dispatch mirrors the async switch case for case. A hook added to one switch needs
		/// the same case in the other, or that identifier throws ArgumentException on that path.
		/// </summary>
		void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnLogin":
					// With no subscribers nothing is invoked and the cast is never evaluated.
					this.OnLoginCore?.Invoke(this, (OnLoginEventArgs)e);
					break;

				case "OnLogout":
					this.OnLogoutCore?.Invoke(this, (OnLogoutEventArgs)e);
					break;

				case "OnCreateWebSocket":
					this.OnCreateWebSocketCore?.Invoke(this, (OnCreateWebSocketEventArgs)e);
					break;

				case "OnCloseWebSocket":
					this.OnCloseWebSocketCore?.Invoke(this, (OnCloseWebSocketEventArgs)e);
					break;

				case "OnCreateSession":
					this.OnCreateSessionCore?.Invoke(this, (OnCreateSessionEventArgs)e);
					break;

				case "OnCloseSession":
					this.OnCloseSessionCore?.Invoke(this, (OnCloseSessionEventArgs)e);
					break;

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		// Backing event for the public event.
		private event EventHandler<OnLoginEventArgs> OnLoginCore;

		// Backing event for the public event.
		private event EventHandler<OnLogoutEventArgs> OnLogoutCore;

		// Backing event for the public event.
		private event EventHandler<OnCreateWebSocketEventArgs> OnCreateWebSocketCore;

		// Backing event for the public event.
		private event EventHandler<OnCloseWebSocketEventArgs> OnCloseWebSocketCore;

		// Backing event for the public event.
		private event EventHandler<OnCreateSessionEventArgs> OnCreateSessionCore;

		// Backing event for the public event.
		private event EventHandler<OnCloseSessionEventArgs> OnCloseSessionCore;

		// Backing event for the public event.
		private event Func<object, OnLoginEventArgs, Task> OnLoginAsyncCore;

		// Backing event for the public event.
		private event Func<object, OnLogoutEventArgs, Task> OnLogoutAsyncCore;

		// Backing event for the public event.
		private event Func<object, OnCreateWebSocketEventArgs, Task> OnCreateWebSocketAsyncCore;

		// Backing event for the public event.
		private event Func<object, OnCloseWebSocketEventArgs, Task> OnCloseWebSocketAsyncCore;

		// Backing event for the public event.
		private event Func<object, OnCreateSessionEventArgs, Task> OnCreateSessionAsyncCore;

		// Backing event for the public event.
		private event Func<object, OnCloseSessionEventArgs, Task> OnCloseSessionAsyncCore;

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnLoginEventArgs> OnLogin
		{
			add
			{
				// Attach first so the rollback below can detach it. If Add fails to register on
				// the first handler, the caller sees the exception and OnLogin is unchanged.
				this.OnLoginCore += value;
				try {
					Add(value);
				} catch {
					this.OnLoginCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					// Remove may unregister the listener when this was the last handler across all
					// twelve events; the finally detaches it whatever the outcome.
					Remove(value);
				} finally {
					this.OnLoginCore -= value;
				}
			}
		}

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnLogoutEventArgs> OnLogout
		{
			add
			{
				// Same attach-then-register order as OnLogin. Subscribing here alone is enough to
				// register the whole listener when AutoRegisterListeners is set.
				this.OnLogoutCore += value;
				try {
					Add(value);
				} catch {
					this.OnLogoutCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnLogoutCore -= value;
				}
			}
		}

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnCreateWebSocketEventArgs> OnCreateWebSocket
		{
			add
			{
				// Adding the same delegate twice stores its hash code twice, so it must be removed
				// twice before the listener can be unregistered.
				this.OnCreateWebSocketCore += value;
				try {
					Add(value);
				} catch {
					this.OnCreateWebSocketCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCreateWebSocketCore -= value;
				}
			}
		}

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnCloseWebSocketEventArgs> OnCloseWebSocket
		{
			add
			{
				// A null value attaches nothing and Add ignores it, so no hash code is counted.
				this.OnCloseWebSocketCore += value;
				try {
					Add(value);
				} catch {
					this.OnCloseWebSocketCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCloseWebSocketCore -= value;
				}
			}
		}

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnCreateSessionEventArgs> OnCreateSession
		{
			add
			{
				// With AutoRegisterListeners off, Add does nothing and the handler is only
				// attached locally.
				this.OnCreateSessionCore += value;
				try {
					Add(value);
				} catch {
					this.OnCreateSessionCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCreateSessionCore -= value;
				}
			}
		}

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnCloseSessionEventArgs> OnCloseSession
		{
			add
			{
				// A handler on OnCloseSession also counts toward the shared list, which keeps the
				// listener registered for every other hook.
				this.OnCloseSessionCore += value;
				try {
					Add(value);
				} catch {
					this.OnCloseSessionCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCloseSessionCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnLoginEventArgs, Task> OnLoginAsync
		{
			add
			{
				// Async handlers are counted in the same list as sync ones, so a listener with
				// only async handlers is still registered.
				this.OnLoginAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnLoginAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					// Removing a delegate that was never added finds no hash code, so nothing is
					// unregistered, and the detach below has no effect.
					this.OnLoginAsyncCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnLogoutEventArgs, Task> OnLogoutAsync
		{
			add
			{
				this.OnLogoutAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnLogoutAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnLogoutAsyncCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnCreateWebSocketEventArgs, Task> OnCreateWebSocketAsync
		{
			add
			{
				this.OnCreateWebSocketAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnCreateWebSocketAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCreateWebSocketAsyncCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnCloseWebSocketEventArgs, Task> OnCloseWebSocketAsync
		{
			add
			{
				this.OnCloseWebSocketAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnCloseWebSocketAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCloseWebSocketAsyncCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnCreateSessionEventArgs, Task> OnCreateSessionAsync
		{
			add
			{
				this.OnCreateSessionAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnCreateSessionAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCreateSessionAsyncCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnCloseSessionEventArgs, Task> OnCloseSessionAsync
		{
			add
			{
				// Keep add and remove paired for each handler so that the shared count can reach
				// zero.
				this.OnCloseSessionAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnCloseSessionAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnCloseSessionAsyncCore -= value;
				}
			}
		}
	}
}
