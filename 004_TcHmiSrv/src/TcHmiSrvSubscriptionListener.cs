/*
 * Routes subscription callbacks to two events. ExternalCall compares the identifier with
 * "OnSubscribe" and "OnUnsubscribe", casts the EventArgs to the matching nested type and raises
 * that event. Any other identifier throws ArgumentException, so callers must pass exactly these
 * strings. Both argument classes carry only the Context.
 */
using System;
using TcHmiSrv.Events;


namespace TcHmiSrv
{
    public class TcHmiSrvSubscriptionListener : TcHmiSrvSubscriptionListenerBase, IExternalCaller<string>
    {

        public event OnSubscribeEventHandler OnSubscribe;
        public event OnUnsubscribeEventHandler OnUnsubscribe;
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            // A null identifier matches no case and reaches the default branch. A null e casts to
            // null without error and is passed to the handlers as is.
            switch (value)
            {
                case "OnSubscribe":
                    OnSubscribe?.Invoke(this, (OnSubscribeEventArgs)e);
                    break;
                case "OnUnsubscribe":
                    OnUnsubscribe?.Invoke(this, (OnUnsubscribeEventArgs)e);
                    break;
                default:
                    throw new ArgumentException("The specified identifier is unknown: " + value, "value");
            }
        }

        public class OnSubscribeEventArgs : EventArgs
        {
            public OnSubscribeEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }

        public class OnUnsubscribeEventArgs : EventArgs
        {
            public OnUnsubscribeEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }
        public delegate ErrorValue OnSubscribeEventHandler(object sender, OnSubscribeEventArgs e);
        public delegate ErrorValue OnUnsubscribeEventHandler(object sender, OnUnsubscribeEventArgs e);
    }
}
