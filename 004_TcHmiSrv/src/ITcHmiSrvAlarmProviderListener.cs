/*
 * Lets a C# subclass act as a native alarm provider listener, handling confirm, alarm list
 * initialization and event listing. The parameterless constructor creates a native listener that
 * this object owns, then connects it: reflection finds which of the three virtual callbacks the
 * runtime subclass overrides, and each overridden one is handed to native code as a delegate,
 * while the rest are passed as null. When native code fires a delegate, the matching SwigDirector
 * method wraps the raw pointers in non-owning objects, calls the virtual method and returns its
 * result as an int. Dispose deletes the native object once, whether it is called directly or from
 * the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace TcHmiSrv {

public abstract class ITcHmiSrvAlarmProviderListener : ITcHmiSrvListener {
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvAlarmProviderListener_0 swigDelegate0;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvAlarmProviderListener_1 swigDelegate1;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvAlarmProviderListener_2 swigDelegate2;

  /// <summary>
  /// The base class gets the pointer converted to its own native base type, while this class keeps
  /// the unconverted pointer for its own native calls.
  /// </summary>
  internal ITcHmiSrvAlarmProviderListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvAlarmProviderListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvAlarmProviderListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvAlarmProviderListener() {
    Dispose();
  }

  /// <summary>
  /// The lock keeps concurrent callers from deleting the native object twice. Clearing the
  /// ownership flag and zeroing the handle make any later call skip the delete, and the base class
  /// then releases its part.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvAlarmProviderListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Default path when no subclass handles the call: it runs the native implementation, and if that
  /// call left a pending exception, the exception is thrown here instead of returning the code.
  /// </summary>
  internal virtual ErrorValue on_confirm(Context ctx, Alarm alm) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvAlarmProviderListener_on_confirm(swigCPtr, Context.getCPtr(ctx), Alarm.getCPtr(alm));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ErrorValue on_initialize_alarm_list(Context ctx) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvAlarmProviderListener_on_initialize_alarm_list(swigCPtr, Context.getCPtr(ctx));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ErrorValue on_list_events(Context ctx, Value evts) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvAlarmProviderListener_on_list_events(swigCPtr, Context.getCPtr(ctx), Value.getCPtr(evts));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Signatures native code calls back through: raw pointers in, the error code out as a plain int.
  /// </summary>
  internal delegate int SwigDelegateITcHmiSrvAlarmProviderListener_0(IntPtr ctx, IntPtr alm);
  internal delegate int SwigDelegateITcHmiSrvAlarmProviderListener_1(IntPtr ctx);
  internal delegate int SwigDelegateITcHmiSrvAlarmProviderListener_2(IntPtr ctx, IntPtr evts);

  /// <summary>
  /// Exact parameter lists used to look each callback up by signature; they must match the virtual
  /// methods' parameters, or GetMethod finds nothing.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes0 = new Type[] { typeof(Context), typeof(Alarm) };
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes1 = new Type[] { typeof(Context) };
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes2 = new Type[] { typeof(Context), typeof(Value) };
  /// <summary>
  /// Passes true, so this object owns the native listener and Dispose will delete it.
  /// </summary>
  internal ITcHmiSrvAlarmProviderListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvAlarmProviderListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// The delegates are kept in fields so they stay referenced as long as this object lives;
  /// otherwise the garbage collector could collect them while native code still holds their
  /// function pointers.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_confirm", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvAlarmProviderListener_0(SwigDirectoron_confirm);
    if (SwigDerivedClassHasMethod("on_initialize_alarm_list", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateITcHmiSrvAlarmProviderListener_1(SwigDirectoron_initialize_alarm_list);
    if (SwigDerivedClassHasMethod("on_list_events", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateITcHmiSrvAlarmProviderListener_2(SwigDirectoron_list_events);
    TcHmiSrvExtPINVOKE.ITcHmiSrvAlarmProviderListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  /// <summary>
  /// GetType() is the runtime subclass, so GetMethod returns the most derived declaration. If only
  /// this class declares on_confirm, DeclaringType is this class, and IsSubclassOf on the same type
  /// is false. If MyProvider overrides it, the result is true.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvAlarmProviderListener));
    return hasDerivedMethod;
  }

  /// <summary>
  /// Both pointers are wrapped without ownership (false), so the native objects outlive these
  /// wrappers. A null alarm pointer becomes null. Any exception is swallowed and reported as 258,
  /// so no managed exception escapes into the native caller.
  /// </summary>
  private int SwigDirectoron_confirm(IntPtr ctx, IntPtr alm) {
    try {
      return (int)on_confirm(new Context(ctx, false), (alm == IntPtr.Zero) ? null : new Alarm(alm, false));
    } catch {
      return 258;
    }
  }

  private int SwigDirectoron_initialize_alarm_list(IntPtr ctx) {
    try {
      return (int)on_initialize_alarm_list(new Context(ctx, false));
    } catch {
      return 258;
    }
  }

  /// <summary>
  /// The event list pointer may be zero, and the override then gets null.
  /// </summary>
  private int SwigDirectoron_list_events(IntPtr ctx, IntPtr evts) {
    try {
      return (int)on_list_events(new Context(ctx, false), (evts == IntPtr.Zero) ? null : new Value(evts, false));
    } catch {
      return 258;
    }
  }
}

}
