using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.ConfigListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnDelete Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnDeleteEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element that was deleted.
        /// </summary>
        /// <remarks>The path is always absolute and cannot be changed.</remarks>
        public string Path { get; }

        /// <summary>
        /// Gets the configuration element that was deleted.
        /// </summary>
        public Value Value { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element that was deleted.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnDeleteEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="path">Path Object.</param>
        /// <param name="value">Value Object.</param>
        /// <param name="reference">Reference Object.</param>
        public OnDeleteEventArgs(Context context, string path, Value value, string reference)
        {
            // Value holds the element that was already removed; the arguments are stored
            // unchecked.
            Context = context;
            Path = path;
            Value = value;
            Reference = reference;
        }
        #endregion
    }
}
