/*
 * Lets a C# subclass answer a single on_shutdown callback from native code. The parameterless
 * constructor creates and owns a native listener, then registers a delegate only if the runtime
 * subclass overrides on_shutdown; otherwise null is registered. When native code calls back, a
 * private bridge wraps the context pointer, runs the override and returns its ErrorValue as an
 * integer, or 258 if it throws. Dispose deletes the native object once, only when this wrapper
 * owns it, then clears the handle.
 */
namespace TcHmiSrv {

using System;
using System.Runtime.InteropServices;

public abstract class ITcHmiSrvShutdownListener : ITcHmiSrvListener {
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;

  internal ITcHmiSrvShutdownListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvShutdownListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvShutdownListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer reuses Dispose; the GC.SuppressFinalize call there stops it from running after
  /// an explicit Dispose.
  /// </summary>
  ~ITcHmiSrvShutdownListener() {
    Dispose();
  }

  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvShutdownListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// The base body calls the native implementation and rethrows any exception left pending by the
  /// native side.
  /// </summary>
  internal virtual ErrorValue on_shutdown(Context ctx) {
    int ret = TcHmiSrvExtPINVOKE.ITcHmiSrvShutdownListener_on_shutdown(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return (ErrorValue)ret;
  }

  internal delegate int SwigDelegateITcHmiSrvShutdownListener_0(IntPtr ctx);

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static System.Type[] swigMethodTypes0 = new System.Type[] { typeof(Context) };

  internal ITcHmiSrvShutdownListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvShutdownListener(), true) {
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_shutdown", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvShutdownListener_0(SwigDirectoron_shutdown);
    TcHmiSrvExtPINVOKE.ITcHmiSrvShutdownListener_director_connect(swigCPtr, swigDelegate0);
  }

  /// <summary>
  /// True only when the found method's declaring type is a strict subclass; a method found on this
  /// class itself gives false.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvShutdownListener));
    return hasDerivedMethod;
  }

  private int SwigDirectoron_shutdown(System.IntPtr ctx) {
    try {
      return (int)on_shutdown(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvShutdownListener_0 swigDelegate0;
}

}
