/*
 * Exposes a native event listener to C# subclasses through three hooks: event changes,
 * localization requests and a change filter. On parameterless construction an owned native
 * listener is created, and reflection decides which hooks the subclass overrides; only those
 * become delegates registered with native code. Incoming native calls go through the SwigDirector
 * methods, which wrap pointers in non-owning objects and return the virtual method's result as an
 * int. Change and request callbacks turn exceptions into 258, but the filter callback has no such
 * handler. Dispose deletes the native listener once and also runs the base disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace TcHmiSrv {

public abstract class ITcHmiSrvEventListener : ITcHmiSrvListener {
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvEventListener_0 swigDelegate0;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvEventListener_1 swigDelegate1;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvEventListener_2 swigDelegate2;

  /// <summary>
  /// Stores the pointer as this class's native type, and hands the base the upcast version.
  /// </summary>
  internal ITcHmiSrvEventListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvEventListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvEventListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvEventListener() {
    Dispose();
  }

  /// <summary>
  /// Lock, ownership reset and handle zeroing together make repeated Dispose calls, including one
  /// from the finalizer, delete the native listener at most once.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvEventListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// The base behavior calls native code and throws any exception it left pending. Subclasses
  /// override this to react to changes.
  /// </summary>
  internal virtual ErrorValue on_change(Context ctx, Event evt) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvEventListener_on_change(swigCPtr, Context.getCPtr(ctx), Event.getCPtr(evt));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// String here is a type from this namespace with getCPtr, not System.String; only locale is a
  /// plain managed string, marshaled directly.
  /// </summary>
  internal virtual ErrorValue on_request(Context ctx, string locale, ILocalizable obj, String localized) {
    ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ITcHmiSrvEventListener_on_request(swigCPtr, Context.getCPtr(ctx), locale, ILocalizable.getCPtr(obj), String.getCPtr(localized));
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the other hooks, this reads the native result with no pending-exception check and
  /// returns it as EventChangeFlags.
  /// </summary>
  internal virtual EventChangeFlags filter() {
    return (EventChangeFlags)TcHmiSrvExtPINVOKE.ITcHmiSrvEventListener_filter(swigCPtr);
  }

  internal delegate int SwigDelegateITcHmiSrvEventListener_0(IntPtr ctx, IntPtr evt);
  internal delegate int SwigDelegateITcHmiSrvEventListener_1(IntPtr ctx, string locale, IntPtr obj, IntPtr localized);
  internal delegate int SwigDelegateITcHmiSrvEventListener_2();

  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes0 = new Type[] { typeof(Context), typeof(Event) };
  /// <summary>
  /// typeof(string) and typeof(String) are distinct entries: the system string for locale, and the
  /// namespace's String wrapper for localized.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes1 = new Type[] { typeof(Context), typeof(string), typeof(ILocalizable), typeof(String) };
  /// <summary>
  /// An empty array matches only a parameterless filter overload.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes2 = new Type[] { };
  internal ITcHmiSrvEventListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvEventListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// Delegates are stored in fields so they are not collected while native code still holds them.
  /// Hooks that are not overridden are passed as null.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_change", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvEventListener_0(SwigDirectoron_change);
    if (SwigDerivedClassHasMethod("on_request", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateITcHmiSrvEventListener_1(SwigDirectoron_request);
    if (SwigDerivedClassHasMethod("filter", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateITcHmiSrvEventListener_2(SwigDirectorfilter);
    TcHmiSrvExtPINVOKE.ITcHmiSrvEventListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  /// <summary>
  /// Example: a subclass that overrides only filter gets true here for filter, because
  /// DeclaringType is the subclass. It gets false for on_change and on_request, which are still
  /// declared by this class.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvEventListener));
    return hasDerivedMethod;
  }

  /// <summary>
  /// The event pointer is wrapped without a zero check, unlike the optional arguments of the other
  /// callbacks.
  /// </summary>
  private int SwigDirectoron_change(IntPtr ctx, IntPtr evt) {
    try {
      return (int)on_change(new Context(ctx, false), new Event(evt, false));
    } catch {
      return 258;
    }
  }

  /// <summary>
  /// obj and localized each become null when their pointer is zero. locale arrives already
  /// marshaled as a managed string.
  /// </summary>
  private int SwigDirectoron_request(IntPtr ctx, string locale, IntPtr obj, IntPtr localized) {
    try {
      return (int)on_request(new Context(ctx, false), locale, (obj == IntPtr.Zero) ? null : new ILocalizable(obj, false), (localized == IntPtr.Zero) ? null : new String(localized, false));
    } catch {
      return 258;
    }
  }

  /// <summary>
  /// There is no try/catch, so an exception from an overridden filter is not mapped to an error
  /// code here.
  /// </summary>
  private int SwigDirectorfilter() {
    return (int)filter();
  }
}

}
