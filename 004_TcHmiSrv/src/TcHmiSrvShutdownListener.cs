/*
 * Raises OnShutdown when ExternalCall receives exactly "OnShutdown", passing the arguments cast to
 * OnShutdownEventArgs, which carry only the Context. Any other identifier throws
 * ArgumentException, and nothing is raised.
 */
using System;
using TcHmiSrv.Events;


namespace TcHmiSrv
{
    public class TcHmiSrvShutdownListener : TcHmiSrvShutdownListenerBase, IExternalCaller<string>
    {

        public event OnShutdownEventHandler OnShutdown;
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            if (value == "OnShutdown")
            {
                // With no handlers nothing runs; the returned ErrorValue is discarded.
                OnShutdown?.Invoke(this, (OnShutdownEventArgs)e);
                return;
            }
            throw new ArgumentException("The specified identifier is unknown: " + value, "value");
        }

        public class OnShutdownEventArgs : EventArgs
        {
            public OnShutdownEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }
        public delegate ErrorValue OnShutdownEventHandler(object sender, OnShutdownEventArgs e);
    }
}
