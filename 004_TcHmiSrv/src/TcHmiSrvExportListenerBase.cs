/*
 * Defines a listener fixed to the export-config type, with two delegate signatures of identical
 * shape that take a context, path, value, root and reference and return a pointer.
 */
namespace TcHmiSrv {
using System;

public class TcHmiSrvExportListenerBase : TcHmiSrvListener {
  internal TcHmiSrvExportListenerBase() : base(ListenerType.ListenerType_ExportConfig) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  public delegate IntPtr SwigDelegateTcHmiSrvExportListenerBase_0(IntPtr ctx, string path, IntPtr value, IntPtr root, string reference);
  public delegate IntPtr SwigDelegateTcHmiSrvExportListenerBase_1(IntPtr ctx, string path, IntPtr value, IntPtr root, string reference);
}
}
