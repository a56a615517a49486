/*
 * Turns session callbacks into four .NET events: login, logout, websocket creation and websocket
 * closing. The explicit ExternalCall implementation is the single entry point. It matches the
 * identifier string, casts the EventArgs to the matching nested argument type and raises that
 * event. Unknown identifiers throw ArgumentException. Each argument class carries only the
 * Context.
 */
using System;
using TcHmiSrv.Events;


namespace TcHmiSrv
{
    public class TcHmiSrvSessionListener : TcHmiSrvSessionListenerBase, IExternalCaller<string>
    {

        public event OnLoginEventHandler OnLogin;
        public event OnLogoutEventHandler OnLogout;
        public event OnCreateWebsocketEventHandler OnCreateWebsocket;
        public event OnCloseWebsocketEventHandler OnCloseWebsocket;
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            // String switch cases compare ordinally and case-sensitively, so "onlogin" reaches the
            // default branch. An args object of the wrong nested type makes the cast throw
            // InvalidCastException before any handler runs.
            switch (value)
            {
                case "OnLogin":
                    // A multicast event runs every handler but yields only the last handler's
                    // ErrorValue, which this method discards; with no handlers nothing happens.
                    OnLogin?.Invoke(this, (OnLoginEventArgs)e);
                    break;
                case "OnLogout":
                    OnLogout?.Invoke(this, (OnLogoutEventArgs)e);
                    break;
                case "OnCreateWebsocket":
                    OnCreateWebsocket?.Invoke(this, (OnCreateWebsocketEventArgs)e);
                    break;
                case "OnCloseWebsocket":
                    OnCloseWebsocket?.Invoke(this, (OnCloseWebsocketEventArgs)e);
                    break;
                default:
                    throw new ArgumentException("The specified identifier is unknown: " + value, "value");
            }
        }

        public class OnLoginEventArgs : EventArgs
        {
            public OnLoginEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }

        public class OnLogoutEventArgs : EventArgs
        {
            public OnLogoutEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }

        public class OnCreateWebsocketEventArgs : EventArgs
        {
            public OnCreateWebsocketEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }

        public class OnCloseWebsocketEventArgs : EventArgs
        {
            public OnCloseWebsocketEventArgs(Context context)
            {
                Context = context;
            }

            public Context Context { get; }
        }
        /// <summary>
        /// Unlike the standard EventHandler pattern, these handlers return an ErrorValue rather
        /// than void.
        /// </summary>
        public delegate ErrorValue OnLoginEventHandler(object sender, OnLoginEventArgs e);
        public delegate ErrorValue OnLogoutEventHandler(object sender, OnLogoutEventArgs e);
        public delegate ErrorValue OnCreateWebsocketEventHandler(object sender, OnCreateWebsocketEventArgs e);
        public delegate ErrorValue OnCloseWebsocketEventHandler(object sender, OnCloseWebsocketEventArgs e);
    }
}
