/*
 * Lets a C# subclass receive four callbacks from native code: on_login, on_logout,
 * on_create_websocket and on_close_websocket. The parameterless constructor creates and owns a
 * native listener object, then registers one delegate slot per callback, filled only for the
 * methods the runtime subclass overrides. Native code invokes a filled slot, which reaches a
 * private bridge that wraps the context pointer, calls the override and returns its ErrorValue as
 * an integer. The base methods themselves call the native implementations, and Dispose deletes the
 * native object once when owned.
 */
namespace TcHmiSrv {

using System;
using System.Runtime.InteropServices;

public abstract class ITcHmiSrvSessionListener : ITcHmiSrvListener {
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer converted by the upcast call, while this class keeps the
  /// pointer as given for its own native calls.
  /// </summary>
  internal ITcHmiSrvSessionListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvSessionListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null listener maps to a zero handle rather than throwing.
  /// </summary>
  internal static HandleRef getCPtr(ITcHmiSrvSessionListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvSessionListener() {
    Dispose();
  }

  /// <summary>
  /// The ownership flag is cleared before the native delete and the handle zeroed afterwards, so a
  /// repeated call deletes nothing. base.Dispose still runs on every call.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvSessionListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Each of the four on_ methods calls its native counterpart and rethrows any exception the
  /// native side left pending before casting the integer result to ErrorValue.
  /// </summary>
  internal virtual ErrorValue on_login(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvSessionListener_on_login(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal virtual ErrorValue on_logout(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvSessionListener_on_logout(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal virtual ErrorValue on_create_websocket(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvSessionListener_on_create_websocket(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal virtual ErrorValue on_close_websocket(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvSessionListener_on_close_websocket(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal delegate int SwigDelegateITcHmiSrvSessionListener_0(IntPtr ctx);
  internal delegate int SwigDelegateITcHmiSrvSessionListener_1(IntPtr ctx);
  internal delegate int SwigDelegateITcHmiSrvSessionListener_2(IntPtr ctx);
  internal delegate int SwigDelegateITcHmiSrvSessionListener_3(IntPtr ctx);

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes0 = new System.Type[] { typeof(Context) };

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes1 = new System.Type[] { typeof(Context) };

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes2 = new System.Type[] { typeof(Context) };

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes3 = new System.Type[] { typeof(Context) };

  /// <summary>
  /// The native object must exist before connecting, because the connect call passes swigCPtr.
  /// </summary>
  internal ITcHmiSrvSessionListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvSessionListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// A delegate is created only for a method a subclass overrides, and the others stay null and are
  /// passed as null. For example, a subclass overriding only on_login sends one delegate followed
  /// by three nulls.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_login", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvSessionListener_0(SwigDirectoron_login);
    if (SwigDerivedClassHasMethod("on_logout", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateITcHmiSrvSessionListener_1(SwigDirectoron_logout);
    if (SwigDerivedClassHasMethod("on_create_websocket", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateITcHmiSrvSessionListener_2(SwigDirectoron_create_websocket);
    if (SwigDerivedClassHasMethod("on_close_websocket", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateITcHmiSrvSessionListener_3(SwigDirectoron_close_websocket);
    TcHmiSrvExtPINVOKE.ITcHmiSrvSessionListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3);
  }

  /// <summary>
  /// GetMethod matches the name and exact parameter types on the runtime type. IsSubclassOf is
  /// false for this class itself, so a method declared only here yields false.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvSessionListener));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Each bridge wraps the raw context pointer, runs the override and returns 258 for any
  /// exception, so none propagates to the native caller.
  /// </summary>
  private int SwigDirectoron_login(System.IntPtr ctx) {
    try {
      return (int)on_login(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

  private int SwigDirectoron_logout(System.IntPtr ctx) {
    try {
      return (int)on_logout(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

  private int SwigDirectoron_create_websocket(System.IntPtr ctx) {
    try {
      return (int)on_create_websocket(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

  private int SwigDirectoron_close_websocket(System.IntPtr ctx) {
    try {
      return (int)on_close_websocket(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

/// <summary>
/// The delegates are held in fields so they stay reachable for as long as this wrapper is, while
/// native code may call them.
/// </summary>
[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvSessionListener_0 swigDelegate0;
[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvSessionListener_1 swigDelegate1;
[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvSessionListener_2 swigDelegate2;
[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvSessionListener_3 swigDelegate3;
}

}
