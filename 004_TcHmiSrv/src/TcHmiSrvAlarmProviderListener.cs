/*
 * Turns alarm provider callbacks into .NET events. Through its base, the listener is registered as
 * the alarm listener type. ExternalCall maps a string identifier to OnConfirm or
 * OnInitialListEvents and hands the EventArgs on, cast to the args type of that event. The older
 * initialize-alarm-list and list-events types stay declared but are marked obsolete.
 */
using System;
using TcHmiSrv;
using TcHmiSrv.Events;

namespace TcHmiSrv {
public class TcHmiSrvAlarmProviderListener : TcHmiSrvAlarmProviderListenerBase, IExternalCaller<String> {
    public class OnConfirmEventArgs : EventArgs {
      public OnConfirmEventArgs(Context context, Alarm alarm) {
        Context = context;
        Alarm = alarm;
      }

      public Context Context { get; }
      public Alarm Alarm { get; }
    }
  /// <summary>
  /// This obsolete mark has no error flag, so using this args type only gives a warning. The
  /// delegate and event that would carry it are marked as errors.
  /// </summary>
  [Obsolete("Type 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnInitializeAlarmListEventArgs' class is obsolete.")]
  public class OnInitializeAlarmListEventArgs : EventArgs {
    public OnInitializeAlarmListEventArgs(Context ctx) {
      Context = ctx;
    }
    public Context Context { get; }
  }

  [Obsolete("Type 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnListEventsEventArgs' class is obsolete.")]
  public class OnListEventsEventArgs : EventArgs {
    public OnListEventsEventArgs(Context context, Value events) {
      Context = context;
      Events = events;
    }
    public Context Context { get; }
    public Value Events { get; }
  }

  public class OnInitialListEventsEventArgs : EventArgs {
    public OnInitialListEventsEventArgs(Context context, Value events) {
      Context = context;
      Events = events;
    }
    public Context Context { get; }
    public Value Events { get; }
  }
    /// <summary>
    /// The handler returns an ErrorValue. If several handlers are subscribed, invoking the delegate
    /// yields only the last handler's result.
    /// </summary>
    public delegate ErrorValue OnConfirmEventHandler(object sender, OnConfirmEventArgs e);
    [Obsolete("Delegate 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnInitializeAlarmListEventHandler' is obsolete.", true)]
    public delegate ErrorValue OnInitializeAlarmListEventHandler(object sender, TcHmiSrvAlarmProviderListener.OnInitializeAlarmListEventArgs e);
    public delegate ErrorValue OnInitialListEventsEventHandler(object sender, OnInitialListEventsEventArgs e);
    [Obsolete("Event 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnListEventsEventHandler' is obsolete.", true)]
    public delegate ErrorValue OnListEventsEventHandler(object sender, TcHmiSrvAlarmProviderListener.OnListEventsEventArgs e);

  /// <summary>
  /// Obsolete with error set to true, so any code that subscribes to this event fails to compile.
  /// </summary>
  [Obsolete("Event 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnInitializeAlarmList' is obsolete.", true)]
  public event OnInitializeAlarmListEventHandler OnInitializeAlarmList;
  [Obsolete("Event 'TcHmiSrv.TcHmiSrvAlarmProviderListener.OnListEvents' is obsolete.", true)]
  public event OnListEventsEventHandler OnListEvents;
  public event OnConfirmEventHandler OnConfirm;
  public event OnInitialListEventsEventHandler OnInitialListEvents;

  public TcHmiSrvAlarmProviderListener() {
  }

  /// <summary>
  /// The identifier must match one case exactly, including letter case. If e is not the matching
  /// args type, the cast throws InvalidCastException before any handler runs. With no subscribers,
  /// the null-conditional Invoke does nothing.
  /// </summary>
  void IExternalCaller<String>.ExternalCall(string value, EventArgs e) {
    switch (value) {
      case "OnConfirm":
        OnConfirm?.Invoke(this, ((OnConfirmEventArgs)e));
        break;
      case "OnInitialListEvents":
        OnInitialListEvents?.Invoke(this, ((OnInitialListEventsEventArgs)e));
        break;
      default:
        // Any unmatched name ends here with ArgumentException, including null and the obsolete
        // names "OnListEvents" and "OnInitializeAlarmList".
        throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
    }
  }
}
}
