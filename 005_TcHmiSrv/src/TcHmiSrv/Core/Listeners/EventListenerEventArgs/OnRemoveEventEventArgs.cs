using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.EventListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnRemoveEvent Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnRemoveEventEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the event instance to be removed.
        /// </summary>
        public Event Event { get; }

        /// <summary>
        /// Gets extension session id. That is a unique session identifier for the extension process. If the
        /// extension process restarts, this id changes.
        /// </summary>
        public string ExtensionSessionId { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnRemoveEventEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="event">Event Object.</param>
        /// <param name="extensionSessionId">ExtensionSessionId Object.</param>
        public OnRemoveEventEventArgs(Context context, Event @event, string extensionSessionId)
        {
            // The arguments are stored as given; ExtensionSessionId changes whenever the extension
            // process restarts.
            Context = context;
            Event = @event;
            ExtensionSessionId = extensionSessionId;
        }
        #endregion
    }
}
