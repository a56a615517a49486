/*
 * Exposes request callbacks as a .NET event. The explicit ExternalCall receives an identifier
 * string and event arguments. Only the exact string "OnRequest" raises OnRequest, with the
 * arguments cast to OnRequestEventArgs (Context plus CommandGroup). Any other identifier throws
 * ArgumentException.
 */
using System;
using TcHmiSrv.Events;


namespace TcHmiSrv
{
    public class TcHmiSrvRequestListener : TcHmiSrvRequestListenerBase, IExternalCaller<string>
    {

        public event OnRequestEventHandler OnRequest;
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            if (value == "OnRequest")
            {
                // With no handlers nothing runs, and the ErrorValue a handler returns is
                // discarded.
                OnRequest?.Invoke(this, (OnRequestEventArgs)e);
                return;
            }
            throw new ArgumentException("The specified identifier is unknown: " + value, "value");
        }

        public class OnRequestEventArgs : EventArgs
        {
            public OnRequestEventArgs(Context context, CommandGroup commands)
            {
                Context = context;
                Commands = commands;
            }

            public Context Context { get; }
            public CommandGroup Commands { get; }
        }
        public delegate ErrorValue OnRequestEventHandler(object sender, OnRequestEventArgs e);
    }
}
