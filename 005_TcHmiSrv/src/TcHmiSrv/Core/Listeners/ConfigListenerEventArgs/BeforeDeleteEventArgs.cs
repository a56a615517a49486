using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.ConfigListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnBeforeDelete Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class BeforeDeleteEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element to delete.
        /// </summary>
        /// <remarks>The path is always absolute.</remarks>
        public string Path { get; }

        /// <summary>
        /// Gets the value to be deleted.
        /// </summary>
        public Value Value { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element to delete.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeDeleteEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="path">Path Object.</param>
        /// <param name="value">Value Object.</param>
        /// <param name="reference">Reference Object.</param>
        public BeforeDeleteEventArgs(Context context, string path, Value value, string reference)
        {
            // The arguments are stored as given; Value is read-only here, so handlers cannot
            // substitute the element being deleted.
            Context = context;
            Path = path;
            Value = value;
            Reference = reference;
        }
        #endregion
    }
}
