/*
 * Base for the listener types: stores the type fixed at construction and wraps callbacks so
 * exceptions become error results.
 */
namespace TcHmiSrv {
using System;
using System.ComponentModel;


public class TcHmiSrvListener : ITcHmiSrvListener, IDisposable {
  public ListenerType Type { get; }

  internal TcHmiSrvListener(ListenerType type) => Type = type;

  public void Dispose() => Dispose(true);

  [EditorBrowsable(EditorBrowsableState.Never)]
  protected ErrorValue invoke(Func<ErrorValue> callback) {
    try {
      return callback.Invoke();
    } catch {
      return ErrorValue.HMI_E_EXTENSION;
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  protected ResultPair invoke(Func<ResultPair> callback) {
    try {
      return callback.Invoke();
    } catch (Exception e) {
      // Unlike the ErrorValue overload, this keeps the exception text as the pair's second value.
      return new ResultPair(ErrorValue.HMI_E_EXTENSION, e.ToString());
    }
  }

  protected virtual void Dispose(bool disposing) {
  }
}
}
