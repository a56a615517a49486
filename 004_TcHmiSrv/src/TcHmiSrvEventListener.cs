/*
 * Exposes server event callbacks as the OnChange, OnReceive and OnListEvents events. ExternalCall
 * selects the event by exact name and casts the EventArgs to that event's args type. Change and
 * receive args carry the extension session id along with the context. Request and filter members
 * remain declared only as obsolete; the delegate and event forms are error-level, so code using
 * them does not compile.
 */
using System;
using TcHmiSrv;
using TcHmiSrv.Events;

namespace TcHmiSrv {
public class TcHmiSrvEventListener : TcHmiSrvEventListenerBase, IExternalCaller<String> {
    public class OnChangeEventArgs : EventArgs {
      /// <summary>
      /// The @ prefix lets the C# keyword serve as the parameter name.
      /// </summary>
      public OnChangeEventArgs(Context context, Event @event, String extensionSessionId) {
        Context = context;
        Event = @event;
        ExtensionSessionId = extensionSessionId;
      }

      public Context Context { get; }
      public Event Event { get; }
      public String ExtensionSessionId { get;  }
  }
    public class OnReceiveEventArgs : EventArgs {
      /// <summary>
      /// The parameter order here is context, session id, events. This differs from
      /// OnChangeEventArgs, where the session id comes last, so positional calls must follow each
      /// constructor.
      /// </summary>
      public OnReceiveEventArgs(Context context, String extensionSessionId, Value events) {
        Context = context;
        Events = events;
        ExtensionSessionId = extensionSessionId;
      }

      public Context Context { get; }
      public Value Events { get; }
      public String ExtensionSessionId { get; }

  }
    public class OnListEventsEventArgs : EventArgs {
      public OnListEventsEventArgs(Context context, Command command) {
        Context = context;
        Command = command;
      }

      public Context Context { get; }
      public Command Command { get; }
    }
    /// <summary>
    /// This args type is obsolete only at warning level, unlike its delegate and event.
    /// </summary>
    [Obsolete("Type 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnRequestEventArgs' class is obsolete.")]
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
  [Obsolete("Delegate 'TcHmiSrv.TcHmiSrvEventListener.FilterEventHandler' is obsolete.", true)]
  public delegate EventChangeFlags FilterEventHandler(object sender, EventArgs e);
    public delegate ErrorValue OnChangeEventHandler(object sender, OnChangeEventArgs e);
    public delegate ErrorValue OnListEventsEventHandler(object sender, OnListEventsEventArgs e);
    public delegate ErrorValue OnReceiveEventHandler(object sender, OnReceiveEventArgs e);
    [Obsolete("Delegate 'TcHmiSrv.TcHmiSrvEventListener.OnRequestEventHandler' is obsolete.", true)]
    public delegate ErrorValue OnRequestEventHandler(object sender, OnRequestEventArgs e);

  public event OnChangeEventHandler OnChange;
  public event OnReceiveEventHandler OnReceive;
  public event OnListEventsEventHandler OnListEvents;
  [Obsolete("Event 'TcHmiSrv.TcHmiSrvEventListener.OnRequestEventHandler' is obsolete.", true)]
  public event OnRequestEventHandler OnRequest;
  [Obsolete("Event 'TcHmiSrv.TcHmiSrvEventLocalizationListener.Filter' is obsolete.", true)]
  public event FilterEventHandler Filter;

  public TcHmiSrvEventListener() {
  }

  /// <summary>
  /// Only three names are handled. "OnRequest", "Filter" and any other string reach default and
  /// throw ArgumentException. A mismatched EventArgs type throws InvalidCastException before any
  /// handler runs.
  /// </summary>
  void IExternalCaller<String>.ExternalCall(string value, EventArgs e) {
    switch (value) {
      case "OnChange":
        OnChange?.Invoke(this, ((OnChangeEventArgs)e));
        break;
      case "OnReceive":
        OnReceive?.Invoke(this, ((OnReceiveEventArgs)e));
        break;
      case "OnListEvents":
        OnListEvents?.Invoke(this, ((OnListEventsEventArgs)e));
        break;
      default:
        throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
    }
  }
}
}
