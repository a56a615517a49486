/*
 * Defines a listener fixed to the event type, plus three delegate signatures that pass context,
 * event, session and command data as raw pointers and return an integer.
 */
namespace TcHmiSrv {
using System;

public class TcHmiSrvEventListenerBase : TcHmiSrvListener {
  internal TcHmiSrvEventListenerBase() : base(ListenerType.ListenerType_Event) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  public delegate int SwigDelegateTcHmiSrvEventListenerBase_0(IntPtr ctx, IntPtr evt, IntPtr extension_session_id);
  public delegate int SwigDelegateTcHmiSrvEventListenerBase_1(IntPtr ctx, IntPtr extension_session_id, IntPtr evts);
  public delegate int SwigDelegateTcHmiSrvEventListenerBase_2(IntPtr ctx, IntPtr command);
}
}
