using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.AlarmProviderListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnInitialListEventsEventArgs Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnInitialListEventsEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

#pragma warning disable CA1819 // Properties should not return arrays
        /// <summary>
        /// Gets the events that were returned from the method that called <see cref="IEventProvider.ListEvents"/>.
        /// </summary>
        public Value Events { get; }
#pragma warning restore CA1819 // Properties should not return arrays
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnInitialListEventsEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="events">Event Object.</param>
        public OnInitialListEventsEventArgs(Context context, Value events)
        {
            // Events holds what the initial list call returned and is stored unchecked.
            Context = context;
            Events = events;
        }
        #endregion
    }
}
