using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.AuthListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnLogin Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnLoginEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the login data of the TwinCAT HMI Server.
        /// </summary>
        public Value Value { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnLoginEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="value">Value Object.</param>
        public OnLoginEventArgs(Context context, Value value)
        {
            // Value carries the login data and is stored unchecked.
            Context = context;
            Value = value;
        }
        #endregion
    }
}
