/*
 * Wraps a native request listener so that a C# subclass can handle requests raised by native code.
 * The parameterless constructor creates and owns a native object, then connects a callback
 * delegate only if a subclass overrides on_request. Native code then calls the private bridge
 * method, which wraps the raw pointers, runs the override and turns its ErrorValue back into an
 * integer. Calls the other way go through on_request's own body into the native implementation.
 * Dispose releases the native object once, and only when this wrapper owns it.
 */
namespace TcHmiSrv {

using System;
using System.Runtime.InteropServices;

public abstract class ITcHmiSrvRequestListener : ITcHmiSrvListener {
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer converted by the upcast call, while this class keeps the
  /// pointer as given for its own native calls.
  /// </summary>
  internal ITcHmiSrvRequestListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvRequestListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvRequestListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvRequestListener() {
    Dispose();
  }

  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvRequestListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Runs the native implementation, then rethrows any exception the native side left pending
  /// before the result is cast to ErrorValue.
  /// </summary>
  internal virtual ErrorValue on_request(Context ctx, CommandGroup commands) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvRequestListener_on_request(swigCPtr, Context.getCPtr(ctx), CommandGroup.getCPtr(commands));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal delegate int SwigDelegateITcHmiSrvRequestListener_0(IntPtr ctx, IntPtr commands);

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes0 = new System.Type[] { typeof(Context), typeof(CommandGroup) };

  internal ITcHmiSrvRequestListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvRequestListener(), true) {
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_request", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvRequestListener_0(SwigDirectoron_request);
    TcHmiSrvExtPINVOKE.ITcHmiSrvRequestListener_director_connect(swigCPtr, swigDelegate0);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvRequestListener));
    return hasDerivedMethod;
  }

  private int SwigDirectoron_request(System.IntPtr ctx, System.IntPtr commands) {
    try {
      // A zero commands pointer becomes null. Any exception is caught and 258 returned instead, so
      // nothing managed propagates into the native caller.
      return (int)on_request(new Context(ctx, false), (commands == IntPtr.Zero) ? null : new CommandGroup(commands, false));
    } catch {
      return 258;
    }
  }

[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvRequestListener_0 swigDelegate0;
}

}
