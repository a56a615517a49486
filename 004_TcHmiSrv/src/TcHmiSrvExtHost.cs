/*
 * Wraps another host implementation and forwards each send, exec, localize, listener,
 * alarm-notification and config call to it unchanged, returning its result. Only this assembly can
 * construct it, and the wrapped host must not be null.
 */
namespace TcHmiSrv {
using System;


public class TcHmiSrvExtHost : ITcHmiSrvExtHost, IDisposable {
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly ITcHmiSrvExtHost _host;

  /// <summary>
  /// Rejecting null here lets every forwarding member call the wrapped host without its own check;
  /// construction fails with ArgumentNullException instead.
  /// </summary>
  internal TcHmiSrvExtHost(ITcHmiSrvExtHost host) => _host = host ?? throw new ArgumentNullException(nameof(host));

  /// <summary>
  /// Runs the virtual Dispose(true) hook, which is empty here, so disposing does not dispose or
  /// release the wrapped host.
  /// </summary>
  public void Dispose() => Dispose(true);

  public ErrorValue send(Context ctx, Message msg) => _host.send(ctx, msg);

  public ErrorValue send(Context ctx, Event evt) => _host.send(ctx, evt);

  public ErrorValue send(Context ctx, Message msg, EventLifetime lifetime) => _host.send(ctx, msg, lifetime);

  public ErrorValue send(Context ctx, Event evt, EventLifetime lifetime) => _host.send(ctx, evt, lifetime);

  public ErrorValue exec(Context ctx, CommandGroup commands) => _host.exec(ctx, commands);

  public ErrorValue exec(Context ctx, Command cmd) => _host.exec(ctx, cmd);

  public String localize(Context ctx, ILocalizable obj) => _host.localize(ctx, obj);

  public void register_listener(Context ctx, ITcHmiSrvListener handler) => _host.register_listener(ctx, handler);

  public void register_listener(Context ctx, ITcHmiSrvListener handler, Value settings) => _host.register_listener(ctx, handler, settings);

  public void unregister_listener(Context ctx, ITcHmiSrvListener handler) => _host.unregister_listener(ctx, handler);

  /// <summary>
  /// Marked obsolete as an error, so any code calling this overload fails to compile; the
  /// context-taking overload is the one to use.
  /// </summary>
  [Obsolete("Unregistering a listener without context is obsolete. Unregister a listener with context instead.", true)]
  public void unregister_listener(ITcHmiSrvListener handler) => _host.unregister_listener(handler);

  public ErrorValue notify_listener(Context ctx, AlarmChangeType type, Alarm alm) => _host.notify_listener(ctx, type, alm);

  public ErrorValue set_config_value(Context ctx, string path, Value value) => _host.set_config_value(ctx, path, value);

  public Value get_config_value(Context ctx, string path) => _host.get_config_value(ctx, path);

  public void reset_temporary_events(Context ctx) => _host.reset_temporary_events(ctx);

  protected virtual void Dispose(bool disposing) {
  }
}
}
