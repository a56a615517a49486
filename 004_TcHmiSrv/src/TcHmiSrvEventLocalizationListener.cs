/*
 * Exposes localization requests as the OnRequest event, passing the context, the locale and the
 * ILocalizable item to each handler. ExternalCall accepts only the name "OnRequest".
 */
using System;
using TcHmiSrv;
using TcHmiSrv.Events;

namespace TcHmiSrv {
public class TcHmiSrvEventLocalizationListener : TcHmiSrvEventLocalizationListenerBase, IExternalCaller<String> {
    public class OnRequestEventArgs : EventArgs {
      public OnRequestEventArgs(Context context, string locale, ILocalizable localizable) {
        Context = context;
        Locale = locale;
        Localizable = localizable;
      }

      public Context Context { get; }
      public string Locale { get; }
      public ILocalizable Localizable { get; }
      public String Localized { get; }
    }
    public delegate ErrorValue OnRequestEventHandler(object sender, OnRequestEventArgs e);

  public event OnRequestEventHandler OnRequest;

  public TcHmiSrvEventLocalizationListener() {
  }

  /// <summary>
  /// An EventArgs of another type throws InvalidCastException. With no subscribers the call does
  /// nothing.
  /// </summary>
  void IExternalCaller<String>.ExternalCall(string value, EventArgs e) {
    switch (value) {
      case "OnRequest":
        OnRequest?.Invoke(this, ((OnRequestEventArgs)e));
        break;
      default:
        throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
    }
  }
}
}
