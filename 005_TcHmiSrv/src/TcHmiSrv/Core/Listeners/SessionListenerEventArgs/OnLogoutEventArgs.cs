using System;
using System.Diagnostics.CodeAnalysis;
namespace TcHmiSrv.Core.Listeners.SessionListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnLogout Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnLogoutEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnLogoutEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        public OnLogoutEventArgs(Context context)
        {
            // The context is stored as given; no null check is made here.
            Context = context;
        }
        #endregion
    }

}
