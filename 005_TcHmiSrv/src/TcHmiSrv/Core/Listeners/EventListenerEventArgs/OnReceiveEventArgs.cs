using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.EventListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnReceiveEvents Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnReceiveEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

#pragma warning disable CA1819 // Properties should not return arrays
        /// <summary>
        /// Gets the events that were send from the extension.
        /// </summary>
        public Value Events { get; }
#pragma warning restore CA1819 // Properties should not return arrays

        /// <summary>
        /// Gets extension session id. That is a unique session identifier for the extension process. If the
        /// extension process restarts, this id changes.
        /// </summary>
        public string ExtensionSessionId { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnReceiveEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="extensionSessionId">Extension Session Id Object.</param>
        /// <param name="events">Events Object.</param>
        public OnReceiveEventArgs(Context context, string extensionSessionId, Value events)
        {
            // Assignment order differs from the parameter order, but each value goes to its
            // matching property.
            Context = context;
            Events = events;
            ExtensionSessionId = extensionSessionId;
        }
        #endregion
    }
}
