/*
 * Exposes the request listener's OnRequest hook as a sync event and an async event, and
 * post-processes each request after its handlers run. Dispatch with the identifier "OnRequest"
 * invokes the handlers and then narrows each command's read value to its path through
 * ResolveSubsymbols, unless the command is marked SubsymbolHandled. With no handlers for the path
 * being called, neither invocation nor resolution happens.
 */
using System;
using System.Threading.Tasks;
using Internals.Events.Extensions;
using Internals.Synchronization.Tasks.Extensions;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.Extensions;
using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;

namespace TcHmiSrv.Core.Listeners
{
	public sealed class RequestListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
	{
		public RequestListener()
			: base()
		{
		}

		public override ListenerType Type
		{
			get
			{
				return ListenerType.Request;
			}
		}

		async Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnRequest":
					// Resolution runs only after the awaited invocation completes, so handlers
					// fill in whole read values before the path narrows them.
					if (this.OnRequestAsyncCore is Func<object, OnRequestEventArgs, Task> eventHandler) {
						var eventArgs = (OnRequestEventArgs)e;
						await eventHandler.InvokeAsync(this, eventArgs).GetAwaitable();
						ResolveSubsymbols(eventArgs);
                    }
					break;

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
		{
			switch (value)
			{
				case "OnRequest":
					if (this.OnRequestCore is EventHandler<OnRequestEventArgs> eventHandler) {
                        var eventArgs = (OnRequestEventArgs)e;
						// If a handler throws, the exception propagates and ResolveSubsymbols is
						// skipped.
						eventHandler(this, eventArgs);
						ResolveSubsymbols(eventArgs);
					}
					break;

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		// Backing event for the public event.
		private event EventHandler<OnRequestEventArgs> OnRequestCore;

		// Backing event for the public event.
		private event Func<object, OnRequestEventArgs, Task> OnRequestAsyncCore;

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<OnRequestEventArgs> OnRequest
		{
			add
			{
				this.OnRequestCore += value;
				try {
					Add(value);
				} catch {
					this.OnRequestCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnRequestCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, OnRequestEventArgs, Task> OnRequestAsync
		{
			add
			{
				this.OnRequestAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.OnRequestAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.OnRequestAsyncCore -= value;
				}
			}
		}

		/// <summary>
		/// Each command with a non-null ReadValue and a non-empty Path has its ReadValue replaced
		/// by the part at that path. A value that ContainsJson is first converted with ToValue
		/// before resolving. Commands already marked SubsymbolHandled are left untouched.
		/// </summary>
		private static void ResolveSubsymbols(OnRequestEventArgs eventArgs)
		{
			if (eventArgs is object) {
				if (eventArgs.Commands is CommandGroup commandGroup) {
					foreach (var command in commandGroup) {
						if (!command.SubsymbolHandled) {
							var readValue = command.ReadValue;
							if (readValue is object) {
								var path = command.Path;
								if (!string.IsNullOrEmpty(path)) {
									if (readValue.ContainsJson) {
										readValue = readValue.ToValue();
									}
									try {
										// A resolve failure is recorded on the command instead of
										// thrown, so the remaining commands are still processed.
										// ExtensionResult gets the absolute HResult (an HResult of
										// -5 gives 5) and ResultString gets the exception text.
										command.ReadValue = readValue.ResolveBy(path);
									} catch (Exception ex) {
										command.ExtensionResult = Convert.ToUInt32(Math.Abs(ex.HResult));
										command.ResultString = ex.ToString();
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
