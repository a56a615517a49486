/*
 * Exposes login and logout callbacks as the OnLogin and OnLogout events. ExternalCall picks the
 * event by its exact name, casts the EventArgs to that event's args type and invokes it; each
 * handler returns an ErrorValue.
 */
using System;
using TcHmiSrv;
using TcHmiSrv.Events;

namespace TcHmiSrv {
public class TcHmiSrvAuthListener : TcHmiSrvAuthListenerBase, IExternalCaller<String> {
    public class OnLoginEventArgs : EventArgs {
      public OnLoginEventArgs(Context context, Value value) {
        Context = context;
        Value = value;
      }

      public Context Context { get; }
      public Value Value { get; }
    }
  public class OnLogoutEventArgs : EventArgs {
    public OnLogoutEventArgs(Context context) {
      Context = context;
    }

    public Context Context { get; }
  }
    public delegate ErrorValue OnLoginEventHandler(object sender, OnLoginEventArgs e);
    public delegate ErrorValue OnLogoutEventHandler(object sender, OnLogoutEventArgs e);
  public event OnLoginEventHandler OnLogin;
  public event OnLogoutEventHandler OnLogout;

  public TcHmiSrvAuthListener() {
  }

  /// <summary>
  /// A mismatched EventArgs type throws InvalidCastException. With no subscribers the call does
  /// nothing, and any other name throws ArgumentException.
  /// </summary>
  void IExternalCaller<String>.ExternalCall(string value, EventArgs e) {
    switch (value) {
      case "OnLogin":
        OnLogin?.Invoke(this, ((OnLoginEventArgs)e));
        break;
      case "OnLogout":
        OnLogout?.Invoke(this, ((OnLogoutEventArgs)e));
        break;
      default:
        throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
    }
  }
}
}
