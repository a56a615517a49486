using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.RequestListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnRequest Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnRequestEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// A command instance for storage of the current commands.
        /// </summary>
        public CommandGroup Commands { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnRequestEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="commands">Command Object.</param>
        public OnRequestEventArgs(Context context, CommandGroup commands)
        {
            // Both references are stored unchecked; handlers work on the same CommandGroup
            // instance the caller passed in.
            Context = context;
            Commands = commands;
        }
        #endregion
    }
}
