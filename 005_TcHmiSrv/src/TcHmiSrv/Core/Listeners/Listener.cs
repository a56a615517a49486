/*
 * Base for the listener classes; it counts subscribed handlers by hash code. When
 * AutoRegisterListeners is on, it registers the listener with the async host on the first handler
 * and unregisters it once the last handler is removed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Internals.Collections.Generic.Extensions;
using TcHmiSrv.Core.General;

namespace TcHmiSrv.Core.Listeners
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class Listener : IListener
	{
		/// <summary>
		/// Holds one entry per subscribed handler across all events of a listener; duplicates are
		/// kept and counted separately.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IList<int> _hashCodes = new List<int>();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _hashCodesLock = new object();

		protected Listener()
			: base()
		{
		}

		public abstract ListenerType Type { get; }

		/// <summary>
		/// Settings passed to RegisterListener; this base returns null.
		/// </summary>
		protected virtual Value DefaultSettings
        {
            get
            {
				return null;
			}
        }

		protected void Add(object handler)
		{
			if (handler != null && TcHmiApplication.AutoRegisterListeners) {
				lock (this._hashCodesLock) {
					// Registers only on the first handler. A failure throws before the hash code
					// is added, so the list stays empty and the next add tries again.
					if (this._hashCodes.IsEmptyGenericCollection()) {
                        // If the host is not an ITcHmiSrvExtAsyncHost or there is no Context,
                        // registration is skipped but the hash code is still counted.
                        if(TcHmiApplication.AsyncHost is ITcHmiSrvExtAsyncHost asyncHost) {
                            if (TcHmiApplication.Context is Context context) {
                                var error = asyncHost.RegisterListener(context, this, this.DefaultSettings);
                                if (error != ErrorValue.HMI_SUCCESS) {
                                    throw new TcHmiException("Register listener failed.", error);
                                }
                            }
                        }
                    }
					this._hashCodes.Add(handler.GetHashCode());
				}
			}
		}

		protected void Remove(object handler)
		{
			if (handler != null && TcHmiApplication.AutoRegisterListeners) {
				lock (this._hashCodesLock) {
					// Unregisters only when this removal found the hash code and left the list
					// empty. Example: add two handlers and remove one, and one entry remains, so
					// the listener stays registered.
					if (this._hashCodes.Remove(handler.GetHashCode()) && this._hashCodes.IsEmptyGenericCollection()) {
                        if (TcHmiApplication.AsyncHost is ITcHmiSrvExtAsyncHost asyncHost) {
                            if (TcHmiApplication.Context is Context context) {
                                asyncHost.UnregisterListener(context, this);
                            }
                        }
                    }
				}
			}
		}
	}
}
