using System;
using System.Diagnostics.CodeAnalysis;
namespace TcHmiSrv.Core.Listeners.ExportListenerEventArgs
{
    /// <summary>
    /// Event arguments for the BeforeImport Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class BeforeImportEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element to import. Empty if full configuration is imported.
        /// </summary>
        /// <remarks>The path is always absolute.</remarks>
        public string Path { get; }

        /// <summary>
        /// Gets the value of an root object with the current configuration.
        /// </summary>
        public Value Value { get; }

        /// <summary>
        /// Gets the root object where the import takes place.
        /// </summary>
        public Value Root { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element to import.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeImportEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="path">Path Object.</param>
        /// <param name="value">Value Object.</param>
        /// <param name="root">Root Object.</param>
        /// <param name="reference">Reference Object.</param>
        public BeforeImportEventArgs(Context context, string path, Value value, Value root, string reference)
        {
            // All arguments are stored unchecked; an empty Path means the whole configuration is
            // imported.
            Context = context;
            Path = path;
            Value = value;
            Root = root;
            Reference = reference;
        }
        #endregion
    }
}
