using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Listeners.AlarmProviderListenerEventArgs
{
    /// <summary>
    /// Event arguments for the OnConfirm Event.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This is necessary for wlanguages that use the namespace as the Type identifier.")]
    public class OnConfirmEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the context instance of this event.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the alarm instance of this event.
        /// </summary>
        public Alarm Alarm { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OnConfirmEventArgs"/> class.
        /// </summary>
        /// <param name="context">Context Object.</param>
        /// <param name="alarm">Alarm Object.</param>
        public OnConfirmEventArgs(Context context, Alarm alarm)
        {
            // The alarm is stored as given; no null check is made here.
            Context = context;
            Alarm = alarm;
        }
        #endregion
    }
}
