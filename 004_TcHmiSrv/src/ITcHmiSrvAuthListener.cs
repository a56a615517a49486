/*
 * Bridges a native authentication listener to C# so a subclass can handle login and logout.
 * Construction without arguments allocates an owned native listener, checks by reflection which of
 * the two callbacks the subclass overrides, and registers a delegate only for those. Native calls
 * then arrive through the SwigDirector methods, which wrap pointers without taking ownership and
 * map any exception to the fixed code 258.
 */
using System;
using System.Runtime.InteropServices;

namespace TcHmiSrv {

public abstract class ITcHmiSrvAuthListener : ITcHmiSrvListener {
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvAuthListener_0 swigDelegate0;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvAuthListener_1 swigDelegate1;

  /// <summary>
  /// This class keeps its own unconverted pointer, separate from the upcast one stored by the base.
  /// </summary>
  internal ITcHmiSrvAuthListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvAuthListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvAuthListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvAuthListener() {
    Dispose();
  }

  /// <summary>
  /// Runs at most one native delete: the ownership flag and handle are reset inside the lock before
  /// base.Dispose runs.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvAuthListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Overridden by subclasses that handle login. The base version forwards to native code and
  /// rethrows any exception the native side left pending.
  /// </summary>
  internal virtual ErrorValue on_login(Context ctx, Value value) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvAuthListener_on_login(swigCPtr, Context.getCPtr(ctx), Value.getCPtr(value));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ErrorValue on_logout(Context ctx) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvAuthListener_on_logout(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal delegate int SwigDelegateITcHmiSrvAuthListener_0(IntPtr ctx, IntPtr value);
  /// <summary>
  /// Logout carries only the context, so its delegate takes a single pointer.
  /// </summary>
  internal delegate int SwigDelegateITcHmiSrvAuthListener_1(IntPtr ctx);

  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes0 = new Type[] { typeof(Context), typeof(Value) };
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes1 = new Type[] { typeof(Context) };
  /// <summary>
  /// SwigDirectorConnect must run after the native object exists, because it registers the
  /// delegates on swigCPtr.
  /// </summary>
  internal ITcHmiSrvAuthListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvAuthListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// If on_logout is not overridden, swigDelegate1 stays null and null is what native code receives
  /// for it.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_login", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvAuthListener_0(SwigDirectoron_login);
    if (SwigDerivedClassHasMethod("on_logout", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateITcHmiSrvAuthListener_1(SwigDirectoron_logout);
    TcHmiSrvExtPINVOKE.ITcHmiSrvAuthListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1);
  }

  /// <summary>
  /// This returns true only when the method found for the exact parameter types is declared in a
  /// class derived from this one.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvAuthListener));
    return hasDerivedMethod;
  }

  /// <summary>
  /// The login value may arrive as a zero pointer and is then passed on as null. The context is
  /// always wrapped.
  /// </summary>
  private int SwigDirectoron_login(IntPtr ctx, IntPtr value) {
    try {
      return (int)on_login(new Context(ctx, false), (value == IntPtr.Zero) ? null : new Value(value, false));
    } catch {
      return 258;
    }
  }

  /// <summary>
  /// A throwing override yields 258 rather than an exception crossing into native code.
  /// </summary>
  private int SwigDirectoron_logout(IntPtr ctx) {
    try {
      return (int)on_logout(new Context(ctx, false));
    } catch {
      return 258;
    }
  }
}

}
