/*
 * Binds alarm listeners to ListenerType_Alarm in TcHmiSrvListener. Its internal constructor lets
 * only types in this assembly derive from it, and Dispose simply forwards to the base.
 */
using System;
using TcHmiSrv;

namespace TcHmiSrv {
public class TcHmiSrvAlarmProviderListenerBase : TcHmiSrvListener {
  internal TcHmiSrvAlarmProviderListenerBase()
    : base(ListenerType.ListenerType_Alarm) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  public delegate int SwigDelegateTcHmiSrvAlarmProviderListenerBase_0(IntPtr ctx, IntPtr alm);
  public delegate int SwigDelegateTcHmiSrvAlarmProviderListenerBase_1(IntPtr ctx, IntPtr evts);
}
}
