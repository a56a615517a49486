using System;
using System.Diagnostics.CodeAnalysis;
namespace TcHmiSrv.Core.Listeners.ConfigListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnRename Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnRenameEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element that was renamed.
        /// </summary>
        /// <remarks>The path is always absolute and cannot be changed.</remarks>
        public string OldPath { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element the configuration element was renamed to.
        /// </summary>
        /// <remarks>The path is always absolute and cannot be changed.</remarks>
        public string NewPath { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element that was renamed.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnRenameEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="oldPath">OldPath Object.</param>
        /// <param name="newPath">NewPath Object.</param>
        /// <param name="reference">Reference Object.</param>
        public OnRenameEventArgs(Context context, string oldPath, string newPath, string reference)
        {
            // Both paths are stored as given, with no validation.
            Context = context;
            OldPath = oldPath;
            NewPath = newPath;
            Reference = reference;
        }
        #endregion
    }
}
