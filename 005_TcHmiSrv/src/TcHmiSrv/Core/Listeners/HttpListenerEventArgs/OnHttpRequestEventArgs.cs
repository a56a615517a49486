using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.HttpListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnHttpRequest Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnHttpRequestEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the http request value.
        /// </summary>
        public Value HttpRequest { get; }

        /// <summary>
        /// Gets or sets the http response value.
        /// </summary>
        public Value HttpResponse { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnHttpRequestEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="httpRequest">HttpRequest Object.</param>
        public OnHttpRequestEventArgs(Context context, Value httpRequest)
        {
            // HttpResponse is not set here, so it stays null until a handler assigns it.
            Context = context;
            HttpRequest = httpRequest;
        }
        #endregion
    }
}
