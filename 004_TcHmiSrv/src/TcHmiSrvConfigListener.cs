/*
 * Exposes configuration callbacks as six events. The three Before events (change, delete, rename)
 * carry the proposed value or paths; the three On events carry what the change affected. Each
 * handler returns a ResultPair. ExternalCall chooses the event from an exact string name and casts
 * the EventArgs to that event's args type. Every args object also carries a Context and a
 * reference string.
 */
using System;
using TcHmiSrv;
using TcHmiSrv.Events;

namespace TcHmiSrv {
public class TcHmiSrvConfigListener : TcHmiSrvConfigListenerBase, IExternalCaller<String> {
    public class BeforeChangeEventArgs : EventArgs {
      public BeforeChangeEventArgs(Context context, string path, Value value, string reference) {
        Context = context;
        Path = path;
        Value = value;
        Reference = reference;
      }

      public Context Context { get; }
      public string Path { get; }
      public Value Value { get; }
      public string Reference { get; }
    }
    /// <summary>
    /// The members match OnDeleteEventArgs, but the two are distinct types. Passing one where
    /// ExternalCall expects the other fails the cast even though the shapes agree.
    /// </summary>
    public class BeforeDeleteEventArgs : EventArgs {
      public BeforeDeleteEventArgs(Context context, string path, Value value, string reference) {
        Context = context;
        Path = path;
        Value = value;
        Reference = reference;
      }

      public Context Context { get; }
      public string Path { get; }
      public Value Value { get; }
      public string Reference { get; }
    }
    public class BeforeRenameEventArgs : EventArgs {
      public BeforeRenameEventArgs(Context context, string oldPath, string newPath, string reference) {
        Context = context;
        // OldPath is stored through Value's explicit conversion from string, so callers read it as
        // a Value while NewPath stays a plain string.
        OldPath = (Value)oldPath;
        NewPath = newPath;
        Reference = reference;
      }

      public Context Context { get; }
      public Value OldPath { get; }
      public string NewPath { get; }
      public string Reference { get; }
    }
    /// <summary>
    /// Unlike BeforeChangeEventArgs, this carries no Value, only the path and reference of the
    /// entry that changed.
    /// </summary>
    public class OnChangeEventArgs : EventArgs {
      public OnChangeEventArgs(Context context, string path, string reference) {
        Context = context;
        Path = path;
        Reference = reference;
      }

      public Context Context { get; }
      public string Path { get; }
      public string Reference { get; }
    }
    public class OnDeleteEventArgs : EventArgs {
      public OnDeleteEventArgs(Context context, string path, Value value, string reference) {
        Context = context;
        Path = path;
        Value = value;
        Reference = reference;
      }

      public Context Context { get; }
      public string Path { get; }
      public Value Value { get; }
      public string Reference { get; }
    }
    public class OnRenameEventArgs : EventArgs {
      public OnRenameEventArgs(Context context, string oldPath, string newPath, string reference) {
        Context = context;
        OldPath = (Value)oldPath;
        NewPath = newPath;
        Reference = reference;
      }

      public Context Context { get; }
      public Value OldPath { get; }
      public string NewPath { get; }
      public string Reference { get; }
    }
    /// <summary>
    /// If several handlers are subscribed, invoking the delegate returns only the last handler's
    /// ResultPair.
    /// </summary>
    public delegate ResultPair BeforeChangeEventHandler(object sender, BeforeChangeEventArgs e);
    public delegate ResultPair BeforeDeleteEventHandler(object sender, BeforeDeleteEventArgs e);
    public delegate ResultPair BeforeRenameEventHandler(object sender, BeforeRenameEventArgs e);
    public delegate ResultPair OnChangeEventHandler(object sender, OnChangeEventArgs e);
    public delegate ResultPair OnDeleteEventHandler(object sender, OnDeleteEventArgs e);
    public delegate ResultPair OnRenameEventHandler(object sender, OnRenameEventArgs e);
  public event BeforeChangeEventHandler BeforeChange;
  public event BeforeDeleteEventHandler BeforeDelete;
  public event BeforeRenameEventHandler BeforeRename;
  public event OnChangeEventHandler OnChange;
  public event OnDeleteEventHandler OnDelete;
  public event OnRenameEventHandler OnRename;

  public TcHmiSrvConfigListener() {
  }

  /// <summary>
  /// Each of the six names maps to exactly one event and one args type; the cast throws
  /// InvalidCastException on a mismatch. With no subscribers nothing happens. Any other name, or
  /// null, throws ArgumentException.
  /// </summary>
  void IExternalCaller<String>.ExternalCall(string value, EventArgs e) {
    switch (value) {
      case "BeforeChange":
        BeforeChange?.Invoke(this, ((BeforeChangeEventArgs)e));
        break;
      case "BeforeDelete":
        BeforeDelete?.Invoke(this, ((BeforeDeleteEventArgs)e));
        break;
      case "BeforeRename":
        BeforeRename?.Invoke(this, ((BeforeRenameEventArgs)e));
        break;
      case "OnChange":
        OnChange?.Invoke(this, ((OnChangeEventArgs)e));
        break;
      case "OnDelete":
        OnDelete?.Invoke(this, ((OnDeleteEventArgs)e));
        break;
      case "OnRename":
        OnRename?.Invoke(this, ((OnRenameEventArgs)e));
        break;
      default:
        throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
    }
  }
}
}
