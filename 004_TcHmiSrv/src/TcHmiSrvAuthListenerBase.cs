/*
 * Binds auth listeners to ListenerType_Auth in TcHmiSrvListener. The internal constructor limits
 * derivation to this assembly.
 */
using System;
using TcHmiSrv;

namespace TcHmiSrv {
public class TcHmiSrvAuthListenerBase : TcHmiSrvListener {
  internal TcHmiSrvAuthListenerBase()
    : base(ListenerType.ListenerType_Auth) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  public delegate int SwigDelegateTcHmiSrvAuthListenerBase_0(IntPtr ctx, IntPtr value);
  public delegate int SwigDelegateTcHmiSrvAuthListenerBase_1(IntPtr ctx);
}
}
