using System;
using System.Diagnostics.CodeAnalysis;
namespace TcHmiSrv.Core.Listeners.ExportListenerEventArgs
{
    /// <summary>
    /// Event arguments for the BeforeExport Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class BeforeExportEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element to export. Empty if full configuration is exported.
        /// </summary>
        /// <remarks>The path is always absolute.</remarks>
        public string Path { get; }

        /// <summary>
        /// Gets the value of an object implementing an interface that has the <see cref="IValueConvertible"/> attribute.
        /// </summary>
        public Value Value { get; }

        /// <summary>
        /// Gets the root object where the export takes place.
        /// </summary>
        /// <remarks>
        /// Unless you modify in this method somewhere else than in the <see cref="Value"/> attribute you <b>MUST</b> make sure that the original root path is preserved.
        /// </remarks>
        public Value Root { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element to export.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeExportEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="path">Path Object.</param>
        /// <param name="value">Value Object.</param>
        /// <param name="root">Root Object.</param>
        /// <param name="reference">Reference Object.</param>
        public BeforeExportEventArgs(Context context, string path, Value value, Value root, string reference)
        {
            // All five arguments are stored as given without validation; Path is empty when the
            // full configuration is exported.
            Context = context;
            Path = path;
            Value = value;
            Root = root;
            Reference = reference;
        }
        #endregion
    }
}
