/*
 * Exposes the shutdown listener's OnShutdown hook as a sync event and an async event, dispatched
 * by the identifier "OnShutdown" from the explicit IExternalCaller and IAsyncExternalCaller
 * methods. The EventArgs are cast to OnShutdownEventArgs. Subscriptions register or unregister the
 * listener with the host through the base Add and Remove.
 */
using System;
using System.Threading.Tasks;
using Internals.Events.Extensions;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.Listeners.ShutdownListenerEventArgs;

namespace TcHmiSrv.Core.Listeners
{
	public sealed class ShutdownListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
	{
		public ShutdownListener()
			: base()
		{
		}

		public override ListenerType Type
		{
			get
			{
				return ListenerType.Shutdown;
			}
		}

		Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnShutdown":
					// The task from InvokeAsync is returned without awaiting, so its completion or
					// fault is seen by whoever awaits it.
					return this.OnShutdownAsyncCore.InvokeAsync(this, (OnShutdownEventArgs)e);

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnShutdown":
					this.OnShutdownCore?.Invoke(this, (OnShutdownEventArgs)e);
					break;

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		// Backing event for the public event.
		private event EventHandler<OnShutdownEventArgs> OnShutdownCore;

		// Backing event for the public event.
		private event Func<object, OnShutdownEventArgs, Task> OnShutdownAsyncCore;

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnShutdownEventArgs> OnShutdown
		{
			add
			{
				this.OnShutdownCore += value;
				try {
					// If registration fails, the handler is detached before the exception leaves
					// the accessor.
					Add(value);
				} catch {
					this.OnShutdownCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					// The detach happens in finally, so a throwing unregister still leaves the
					// handler removed.
					Remove(value);
				} finally {
					this.OnShutdownCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnShutdownEventArgs, Task> OnShutdownAsync
		{
			add
			{
				this.OnShutdownAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnShutdownAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnShutdownAsyncCore -= value;
				}
			}
		}
	}
}
