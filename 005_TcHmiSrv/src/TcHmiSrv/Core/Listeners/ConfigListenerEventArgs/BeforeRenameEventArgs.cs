using System;
using System.Diagnostics.CodeAnalysis;
namespace TcHmiSrv.Core.Listeners.ConfigListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnBeforeRename Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class BeforeRenameEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element to rename.
        /// </summary>
        /// <remarks>The path is always absolute.</remarks>
        public string OldPath { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element the target path.
        /// </summary>
        /// <remarks>The path is always absolute.</remarks>
        public string NewPath { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element to change.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeRenameEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="oldPath">OldPath Object.</param>
        /// <param name="newPath">NewPath Object.</param>
        /// <param name="reference">Reference Object.</param>
        public BeforeRenameEventArgs(Context context, string oldPath, string newPath, string reference)
        {
            // Both paths are stored unchecked; the constructor does not require them to differ.
            Context = context;
            OldPath = oldPath;
            NewPath = newPath;
            Reference = reference;
        }
        #endregion
    }
}
