using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.ConfigListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnBeforeChange Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class BeforeChangeEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the absolute path to the configuration element to change.
        /// </summary>
        /// <remarks>The path is always absolute.</remarks>
        public string Path { get; }

        /// <summary>
        /// Gets or sets the value recently created.
        /// </summary>
        public Value Value { get; set; }

        /// <summary>
        /// Gets the symbol reference to the configuration element to change.
        /// </summary>
        public string Reference { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeChangeEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="path">Path Object.</param>
        /// <param name="value">Value Object.</param>
        /// <param name="reference">Reference Object.</param>
        public BeforeChangeEventArgs(Context context, string path, Value value, string reference)
        {
            // Value has a setter, so a handler may replace the value before the change is applied;
            // the initial value is stored unchecked.
            Context = context;
            Path = path;
            Value = value;
            Reference = reference;
        }
        #endregion
    }
}
