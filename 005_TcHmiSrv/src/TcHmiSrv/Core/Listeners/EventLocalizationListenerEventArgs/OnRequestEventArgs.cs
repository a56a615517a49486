using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.EventLocalizationListenerEventArgs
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
        /// Gets the locale for which the localization is required.
        /// </summary>
        public string Locale { get; }

        /// <summary>
        /// Gets or sets the localization data of the TwinCAT HMI Server.
        /// </summary>
        public string Localized { get; set; } = string.Empty;

        /// <summary>
        /// Gets the localizable source object.
        /// </summary>
        public ILocalizable? Localizable { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnRequestEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="locale">Locale Object.</param>
        /// <param name="localizable">Localizabl Object.</param>
        public OnRequestEventArgs(Context context, string locale, ILocalizable? localizable)
        {
            Context = context;
            Locale = locale;

            // Only Message and Alarm sources are kept; any other localizable type, or a null
            // argument, leaves Localizable null.
            ILocalizable? source = null;
            if (localizable != null)
            {
                switch (localizable.Type)
                {
                    case ValueType.Message:
                        // The cast to the concrete type throws if an object reports Message or
                        // Alarm as its Type but is not of that class.
                        source = (Message)localizable;
                        break;
                    case ValueType.Alarm:
                        source = (Alarm)localizable;
                        break;
                }
            }

            Localizable = source;
        }
        #endregion
    }
}
