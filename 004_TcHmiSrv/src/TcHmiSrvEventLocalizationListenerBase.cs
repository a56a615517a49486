/*
 * Defines a listener fixed to the event-localization type and one delegate signature taking a
 * context pointer, a locale string and two object pointers.
 */
namespace TcHmiSrv {
using System;

public class TcHmiSrvEventLocalizationListenerBase : TcHmiSrvListener {
  internal TcHmiSrvEventLocalizationListenerBase() : base(ListenerType.ListenerType_EventLocalization) {
  }

  protected override void Dispose(bool disposing) {
    base.Dispose(disposing);
  }

  public delegate int SwigDelegateTcHmiSrvEventLocalizationListenerBase_0(IntPtr ctx, string locale, IntPtr obj, IntPtr localized);
}
}
