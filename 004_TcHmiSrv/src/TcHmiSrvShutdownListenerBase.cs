/*
 * Listener base registered as ListenerType_Shutdown; its internal constructor limits derivation to
 * this assembly, and Dispose only forwards to the base.
 */
using System;


namespace TcHmiSrv
{
    public class TcHmiSrvShutdownListenerBase : TcHmiSrvListener
    {

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        internal TcHmiSrvShutdownListenerBase() : base(ListenerType.ListenerType_Shutdown)
        {
        }

        public delegate int SwigDelegateTcHmiSrvShutdownListenerBase_0(IntPtr ctx);

    }
}
