/*
 * Binds config listeners to ListenerType_Config in TcHmiSrvListener, with an internal constructor
 * that limits derivation to this assembly.
 */
using System;
using TcHmiSrv;

namespace TcHmiSrv {
public class TcHmiSrvConfigListenerBase : TcHmiSrvListener {
  internal TcHmiSrvConfigListenerBase()
    : base(ListenerType.ListenerType_Config) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  /// <summary>
  /// Each delegate passes the context and any value as IntPtr and returns IntPtr. _2 and _5 take an
  /// old and a new path, _3 takes no value, and _0, _1 and _4 share the path-value-reference shape.
  /// </summary>
  public delegate IntPtr SwigDelegateTcHmiSrvConfigListenerBase_0(IntPtr ctx, string path, IntPtr value, string reference);
  public delegate IntPtr SwigDelegateTcHmiSrvConfigListenerBase_1(IntPtr ctx, string path, IntPtr value, string reference);
  public delegate IntPtr SwigDelegateTcHmiSrvConfigListenerBase_2(IntPtr ctx, string old_path, string new_path, string reference);
  public delegate IntPtr SwigDelegateTcHmiSrvConfigListenerBase_3(IntPtr ctx, string path, string reference);
  public delegate IntPtr SwigDelegateTcHmiSrvConfigListenerBase_4(IntPtr ctx, string path, IntPtr value, string reference);
  public delegate IntPtr SwigDelegateTcHmiSrvConfigListenerBase_5(IntPtr ctx, string old_path, string new_path, string reference);
}
}
