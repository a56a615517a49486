/*
 * Base for session listeners: the internal constructor passes ListenerType_Session to
 * TcHmiSrvListener, so only this assembly can derive from it. Dispose simply forwards to the base.
 */
using System;


namespace TcHmiSrv
{
    public class TcHmiSrvSessionListenerBase : TcHmiSrvListener
    {

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        internal TcHmiSrvSessionListenerBase() : base(ListenerType.ListenerType_Session)
        {
        }

        /// <summary>
        /// Six delegate types share one signature: a native context pointer in, an int out.
        /// </summary>
        public delegate int SwigDelegateTcHmiSrvSessionListenerBase_0(IntPtr ctx);
        public delegate int SwigDelegateTcHmiSrvSessionListenerBase_1(IntPtr ctx);
        public delegate int SwigDelegateTcHmiSrvSessionListenerBase_2(IntPtr ctx);
        public delegate int SwigDelegateTcHmiSrvSessionListenerBase_3(IntPtr ctx);
        public delegate int SwigDelegateTcHmiSrvSessionListenerBase_4(IntPtr ctx);
        public delegate int SwigDelegateTcHmiSrvSessionListenerBase_5(IntPtr ctx);

    }
}
