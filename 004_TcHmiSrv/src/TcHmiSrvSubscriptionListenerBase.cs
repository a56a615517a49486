/*
 * Base for subscription listeners: constructs TcHmiSrvListener with ListenerType_Subscription and
 * forwards Dispose. Its two delegate types share one signature, a native context pointer to an
 * int.
 */
using System;


namespace TcHmiSrv
{
    public class TcHmiSrvSubscriptionListenerBase : TcHmiSrvListener
    {

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        internal TcHmiSrvSubscriptionListenerBase() : base(ListenerType.ListenerType_Subscription)
        {
        }

        public delegate int SwigDelegateTcHmiSrvSubscriptionListenerBase_0(IntPtr ctx);
        public delegate int SwigDelegateTcHmiSrvSubscriptionListenerBase_1(IntPtr ctx);

    }
}
