using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.EventListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnListEvents Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnListEventsEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the The command which should be extended to list events. However, the list events command 
        /// cannot be completely handled by the extension. The TwinCAT HMI Server adds additional information to the list of events
        /// for the events that are required from the session <b>after</b> the data is returned by the extension.        
        /// </summary>
        /// <remarks>
        /// See the documentation for examples.
        /// </remarks>
        public Command Command { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnListEventsEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="command">Command Object.</param>
        public OnListEventsEventArgs(Context context, Command command)
        {
            // The handler extends this same command instance; the server appends its own data to
            // it after the handler returns.
            Context = context;
            Command = command;
        }
        #endregion
    }
}
