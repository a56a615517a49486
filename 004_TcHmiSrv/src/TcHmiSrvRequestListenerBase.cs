/*
 * Defines a listener fixed to the request type, with one delegate signature taking context and
 * command pointers and returning nothing.
 */
namespace TcHmiSrv {
using System;

public class TcHmiSrvRequestListenerBase : TcHmiSrvListener {
  internal TcHmiSrvRequestListenerBase() : base(ListenerType.ListenerType_Request) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  public delegate void SwigDelegateTcHmiSrvRequestListenerBase_0(IntPtr ctx, IntPtr commands);
}
}
