/*
 * Exposes export and import callbacks as the BeforeExport and BeforeImport events, whose handlers
 * return a ResultPair. ExternalCall picks the event by exact name and casts the EventArgs to the
 * args type of that event. Each args object carries the path and its value, together with a
 * separate Root value and a reference string.
 */
using System;
using TcHmiSrv;
using TcHmiSrv.Events;

namespace TcHmiSrv {
public class TcHmiSrvExportListener : TcHmiSrvExportListenerBase, IExternalCaller<String> {
    public class BeforeExportEventArgs : EventArgs {
      public BeforeExportEventArgs(Context context, string path, Value value, Value root, string reference) {
        Context = context;
        Path = path;
        Value = value;
        Root = root;
        Reference = reference;
      }

      public Context Context { get; }
      public string Path { get; }
      public Value Value { get; }
      public Value Root { get; }
      public string Reference { get; }
    }
    /// <summary>
    /// Its members match BeforeExportEventArgs, but the types are distinct. A cast fails if the
    /// args for the other event arrive.
    /// </summary>
    public class BeforeImportEventArgs : EventArgs {
      public BeforeImportEventArgs(Context context, string path, Value value, Value root, string reference) {
        Context = context;
        Path = path;
        Value = value;
        Root = root;
        Reference = reference;
      }

      public Context Context { get; }
      public string Path { get; }
      public Value Value { get; }
      public Value Root { get; }
      public string Reference { get; }
    }
    public delegate ResultPair BeforeExportEventHandler(object sender, BeforeExportEventArgs e);
    public delegate ResultPair BeforeImportEventHandler(object sender, BeforeImportEventArgs e);
  public event BeforeExportEventHandler BeforeExport;
  public event BeforeImportEventHandler BeforeImport;

  public TcHmiSrvExportListener() {
  }

  /// <summary>
  /// Unmatched names, including null, throw ArgumentException. A mismatched args type throws
  /// InvalidCastException, and with no subscribers nothing is raised.
  /// </summary>
  void IExternalCaller<String>.ExternalCall(string value, EventArgs e) {
    switch (value) {
      case "BeforeExport":
        BeforeExport?.Invoke(this, ((BeforeExportEventArgs)e));
        break;
      case "BeforeImport":
        BeforeImport?.Invoke(this, ((BeforeImportEventArgs)e));
        break;
      default:
        throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
    }
  }
}
}
