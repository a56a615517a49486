/*
 * Exposes the export-configuration listener's two hooks, BeforeExport and BeforeImport, each as a
 * sync event and an async event. Callers dispatch through the explicit IExternalCaller and
 * IAsyncExternalCaller methods with a string identifier, which picks the backing event and casts
 * the EventArgs to the matching type. Each public event's accessors attach the delegate to its
 * backing event and call the base Add and Remove. Those methods count handlers and register or
 * unregister the listener with the host when AutoRegisterListeners is set.
 */
using System;
using System.Threading.Tasks;
using Internals.Events.Extensions;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.Listeners.ExportListenerEventArgs;

namespace TcHmiSrv.Core.Listeners
{
	public sealed class ExportListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
	{
		public ExportListener()
			: base()
		{
		}

		/// <summary>
		/// Reports ExportConfig as this listener's kind, which the base class declares abstract.
		/// </summary>
		public override ListenerType Type
		{
			get
			{
				return ListenerType.ExportConfig;
			}
		}

		/// <summary>
		/// Async dispatch: an unknown identifier throws ArgumentException, and a wrong EventArgs
		/// type for a known identifier throws InvalidCastException at the cast.
		/// </summary>
		Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
		{
			switch (value)
			{
				case "BeforeExport":
					return this.BeforeExportAsyncCore.InvokeAsync(this, (BeforeExportEventArgs)e);

				case "BeforeImport":
					return this.BeforeImportAsyncCore.InvokeAsync(this, (BeforeImportEventArgs)e);

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		/// <summary>
		/// Sync dispatch: with no subscribers the null-conditional call also skips the cast, so a
		/// mismatched EventArgs only throws when handlers exist.
		/// </summary>
		void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
		{
			switch (value)
			{
				case "BeforeExport":
					this.BeforeExportCore?.Invoke(this, (BeforeExportEventArgs)e);
					break;

				case "BeforeImport":
					this.BeforeImportCore?.Invoke(this, (BeforeImportEventArgs)e);
					break;

				default:
					throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
			}
		}

		// Backing event for the public event.
		private event EventHandler<BeforeExportEventArgs> BeforeExportCore;

		// Backing event for the public event.
		private event EventHandler<BeforeImportEventArgs> BeforeImportCore;

		// Backing event for the public event.
		private event Func<object, BeforeExportEventArgs, Task> BeforeExportAsyncCore;

		// Backing event for the public event.
		private event Func<object, BeforeImportEventArgs, Task> BeforeImportAsyncCore;

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<BeforeExportEventArgs> BeforeExport
		{
			add
			{
				// The delegate is attached before Add so that a registration failure inside Add
				// can be undone below, leaving the event as it was before the call.
				this.BeforeExportCore += value;
				try {
					Add(value);
				} catch {
					this.BeforeExportCore -= value;
					throw;
				}
			}

			remove
			{
				// Remove runs first, but the finally detaches the delegate even if unregistering
				// throws.
				try {
					Remove(value);
				} finally {
					this.BeforeExportCore -= value;
				}
			}
		}

		// Event connector regardless of "AutoRegisterListeners".
		public event EventHandler<BeforeImportEventArgs> BeforeImport
		{
			add
			{
				// Same order as BeforeExport: attach, register, and on failure detach and rethrow.
				this.BeforeImportCore += value;
				try {
					Add(value);
				} catch {
					this.BeforeImportCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.BeforeImportCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, BeforeExportEventArgs, Task> BeforeExportAsync
		{
			add
			{
				this.BeforeExportAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.BeforeExportAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.BeforeExportAsyncCore -= value;
				}
			}
		}

		// Async event connector regardless of "AutoRegisterListeners".
		public event Func<object, BeforeImportEventArgs, Task> BeforeImportAsync
		{
			add
			{
				this.BeforeImportAsyncCore += value;
				try {
					Add(value);
				} catch {
					this.BeforeImportAsyncCore -= value;
					throw;
				}
			}

			remove
			{
				try {
					Remove(value);
				} finally {
					this.BeforeImportAsyncCore -= value;
				}
			}
		}
	}
}
