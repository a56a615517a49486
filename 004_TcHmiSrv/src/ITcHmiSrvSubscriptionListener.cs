/*
 * Lets a C# subclass handle the on_subscribe and on_unsubscribe callbacks from native code. The
 * parameterless constructor creates and owns a native listener, then registers two delegate slots,
 * each filled only when the runtime subclass overrides the matching method. Native code calls a
 * filled slot, whose private bridge wraps the context pointer, runs the override and converts its
 * ErrorValue to an integer. The on_ methods in this class call the native implementations, and
 * Dispose frees the native object once when owned.
 */
namespace TcHmiSrv {

using System;
using System.Runtime.InteropServices;

public abstract class ITcHmiSrvSubscriptionListener : ITcHmiSrvListener {
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer converted by the upcast call, while this class keeps the
  /// pointer as given for its own native calls.
  /// </summary>
  internal ITcHmiSrvSubscriptionListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvSubscriptionListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvSubscriptionListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvSubscriptionListener() {
    Dispose();
  }

  /// <summary>
  /// The ownership flag is cleared before the native delete and the handle zeroed afterwards, so a
  /// second call, including one from the finalizer, deletes nothing. base.Dispose runs every time.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvSubscriptionListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Both on_ methods call their native counterparts and rethrow any exception the native side left
  /// pending before casting the result.
  /// </summary>
  internal virtual ErrorValue on_subscribe(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvSubscriptionListener_on_subscribe(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal virtual ErrorValue on_unsubscribe(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvSubscriptionListener_on_unsubscribe(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal delegate int SwigDelegateITcHmiSrvSubscriptionListener_0(IntPtr ctx);
  internal delegate int SwigDelegateITcHmiSrvSubscriptionListener_1(IntPtr ctx);

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes0 = new System.Type[] { typeof(Context) };

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes1 = new System.Type[] { typeof(Context) };

  internal ITcHmiSrvSubscriptionListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvSubscriptionListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// For example, a subclass overriding only on_unsubscribe registers null first and a delegate
  /// second.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_subscribe", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvSubscriptionListener_0(SwigDirectoron_subscribe);
    if (SwigDerivedClassHasMethod("on_unsubscribe", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateITcHmiSrvSubscriptionListener_1(SwigDirectoron_unsubscribe);
    TcHmiSrvExtPINVOKE.ITcHmiSrvSubscriptionListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvSubscriptionListener));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Each bridge wraps the context pointer and returns 258 for any exception, so none reaches the
  /// native caller.
  /// </summary>
  private int SwigDirectoron_subscribe(System.IntPtr ctx) {
    try {
      return (int)on_subscribe(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

  private int SwigDirectoron_unsubscribe(System.IntPtr ctx) {
    try {
      return (int)on_unsubscribe(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

/// <summary>
/// The delegates live in fields so they stay reachable as long as this wrapper, while native code
/// may still call them.
/// </summary>
[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvSubscriptionListener_0 swigDelegate0;
[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvSubscriptionListener_1 swigDelegate1;
}

}
