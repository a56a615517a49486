/*
 * Exposes the HTTP listener's single OnHttpRequest hook as a sync event and an async event. A
 * string identifier passed to the explicit IExternalCaller or IAsyncExternalCaller method selects
 * the event and casts the EventArgs to OnHttpRequestEventArgs, and any other identifier throws
 * ArgumentException. Subscribing and unsubscribing go through the base Add and Remove, which
 * handle host registration.
 */
using System;
using System.Threading.Tasks;
using Internals.Events.Extensions;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.Listeners.HttpListenerEventArgs;

namespace TcHmiSrv.Core.Listeners
{
	public sealed class HttpListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
	{
		public HttpListener()
			: base()
		{
		}

		public override ListenerType Type
		{
			get
			{
				return ListenerType.Http;
			}
		}

		Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnHttpRequest":
					return this.OnHttpRequestAsyncCore.InvokeAsync(this, (OnHttpRequestEventArgs)e);

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnHttpRequest":
					// Sync invocation runs the handlers in subscription order, and an exception in
					// one stops the rest.
					this.OnHttpRequestCore?.Invoke(this, (OnHttpRequestEventArgs)e);
					break;

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		// Backing event for the public event.
		private event EventHandler<OnHttpRequestEventArgs> OnHttpRequestCore;

		// Backing event for the public event.
		private event Func<object, OnHttpRequestEventArgs, Task> OnHttpRequestAsyncCore;

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnHttpRequestEventArgs> OnHttpRequest
		{
			add
			{
				// Attach first, then register through Add; if Add throws, the handler is detached
				// again and the exception propagates.
				this.OnHttpRequestCore += value;
				try {
					Add(value);
				} catch {
					this.OnHttpRequestCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					// Unregistering may throw, yet the handler is still detached here.
					this.OnHttpRequestCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnHttpRequestEventArgs, Task> OnHttpRequestAsync
		{
			add
			{
				this.OnHttpRequestAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnHttpRequestAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnHttpRequestAsyncCore -= value;
				}
			}
		}
	}
}
