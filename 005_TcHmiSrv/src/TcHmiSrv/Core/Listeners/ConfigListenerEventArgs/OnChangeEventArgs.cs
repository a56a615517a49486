using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.ConfigListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnChange Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnChangeEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element that was changed.
        /// </summary>
        /// <remarks>The path is always absolute and cannot be changed.</remarks>
        public string Path { get; }

        /// <summary>
        /// Gets the symbol reference to the configuration element that was changed.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnChangeEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="path">Path Object.</param>
        /// <param name="reference">Reference Object.</param>
        public OnChangeEventArgs(Context context, string path, string reference)
        {
            // The arguments are stored as given, with no validation.
            Context = context;
            Path = path;
            Reference = reference;
        }
        #endregion
    }
}
