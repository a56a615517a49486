/*
 * Wraps a native configuration listener so managed subclasses can handle configuration change,
 * delete and rename events. The constructor creates the native object and then registers callback
 * delegates only for the hook methods a subclass overrides. When the native side fires an event, a
 * private SwigDirector method wraps the raw pointers in non-owning Context and Value objects and
 * calls the virtual hook. It hands back the handle of the resulting ResultPair, or an
 * HMI_E_UNEXPECTED result if the hook throws. Hooks that are not overridden call straight into the
 * native implementation, and Dispose frees the native object when this wrapper owns it.
 */
namespace TcHmiSrv {
using System;
using System.Runtime.InteropServices;

public abstract class ITcHmiSrvConfigListener : ITcHmiSrvListener {
  /// <summary>
  /// The base class receives the pointer converted by the upcast call, while this class keeps the
  /// unconverted pointer in swigCPtr, so each level of the hierarchy holds the address that matches
  /// its own native type.
  /// </summary>
  internal ITcHmiSrvConfigListener(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ITcHmiSrvConfigListener obj) {
    // A null listener becomes a zero handle, so native calls receive a null pointer instead of
    // failing on a null dereference.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ITcHmiSrvConfigListener() {
    Dispose();
  }

  /// <summary>
  /// Clears the ownership flag before deleting and zeroes the handle afterwards, so a second call
  /// (for example, explicit Dispose followed by the finalizer) skips the native delete. The handle
  /// is zeroed even when the object was not owned, which leaves a borrowed wrapper inert without
  /// freeing memory it does not own.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          TcHmiSrvExtPINVOKE.delete_ITcHmiSrvConfigListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      // Runs after this level is released, so the base class then releases the handle it received
      // from the upcast.
      base.Dispose();
    }
  }

  /// <summary>
  /// Base behaviour for the hook calls the native implementation directly. The returned ResultPair
  /// is created with ownership true, so the managed wrapper frees that native result. Any exception
  /// the native call recorded is rethrown here, after the call returns.
  /// </summary>
  internal virtual ResultPair before_change(Context ctx, string path, Value value, string reference) {
    ResultPair ret = new ResultPair(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_before_change(swigCPtr, Context.getCPtr(ctx), path, Value.getCPtr(value), reference), true);
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ResultPair before_delete(Context ctx, string path, Value value, string reference) {
    ResultPair ret = new ResultPair(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_before_delete(swigCPtr, Context.getCPtr(ctx), path, Value.getCPtr(value), reference), true);
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ResultPair before_rename(Context ctx, string old_path, string new_path, string reference) {
    ResultPair ret = new ResultPair(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_before_rename(swigCPtr, Context.getCPtr(ctx), old_path, new_path, reference), true);
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the other hooks, on_change receives no Value, only the path and the reference string.
  /// </summary>
  internal virtual ResultPair on_change(Context ctx, string path, string reference) {
    ResultPair ret = new ResultPair(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_on_change(swigCPtr, Context.getCPtr(ctx), path, reference), true);
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ResultPair on_delete(Context ctx, string path, Value value, string reference) {
    ResultPair ret = new ResultPair(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_on_delete(swigCPtr, Context.getCPtr(ctx), path, Value.getCPtr(value), reference), true);
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  internal virtual ResultPair on_rename(Context ctx, string old_path, string new_path, string reference) {
    ResultPair ret = new ResultPair(TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_on_rename(swigCPtr, Context.getCPtr(ctx), old_path, new_path, reference), true);
    if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "new ITcHmiSrvConfigListener()", Justification = "GC object tracking")]
  internal ITcHmiSrvConfigListener() : this(TcHmiSrvExtPINVOKE.new_ITcHmiSrvConfigListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// Each delegate stays null unless the runtime type overrides the matching hook. For example, a
  /// subclass that overrides only on_change sets swigDelegate3 and passes null for the other five.
  /// The delegates are kept in fields so they remain reachable as long as this object does; a
  /// collected delegate would leave the native side holding a dead function pointer.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("before_change", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateITcHmiSrvConfigListener_0(SwigDirectorbefore_change);
    if (SwigDerivedClassHasMethod("before_delete", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateITcHmiSrvConfigListener_1(SwigDirectorbefore_delete);
    if (SwigDerivedClassHasMethod("before_rename", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateITcHmiSrvConfigListener_2(SwigDirectorbefore_rename);
    if (SwigDerivedClassHasMethod("on_change", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateITcHmiSrvConfigListener_3(SwigDirectoron_change);
    if (SwigDerivedClassHasMethod("on_delete", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateITcHmiSrvConfigListener_4(SwigDirectoron_delete);
    if (SwigDerivedClassHasMethod("on_rename", swigMethodTypes5))
      swigDelegate5 = new SwigDelegateITcHmiSrvConfigListener_5(SwigDirectoron_rename);
    TcHmiSrvExtPINVOKE.ITcHmiSrvConfigListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    // NonPublic is needed because the hooks are internal. The exact Type array picks the one
    // overload whose parameters match.
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, methodTypes, null);
    // For an override, DeclaringType is the subclass and the check is true. For a hook that is not
    // overridden, DeclaringType is ITcHmiSrvConfigListener itself, and IsSubclassOf returns false
    // for the same type.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(ITcHmiSrvConfigListener));
    return hasDerivedMethod;
  }

  private global::System.IntPtr SwigDirectorbefore_change(global::System.IntPtr ctx, string path, global::System.IntPtr value, string reference) {
    try {
      // The Context and Value wrappers are created with ownership false, so collecting them never
      // deletes objects that belong to the native caller.
      return ResultPair.getCPtr(before_change(new Context(ctx, false), path, new Value(value, false), reference)).Handle;
    } catch (Exception) {
      // Any exception from the hook is turned into an HMI_E_UNEXPECTED result here rather than
      // being allowed to unwind into native code.
      return ResultPair.getCPtr(new ResultPair(ErrorValue.HMI_E_UNEXPECTED)).Handle;
    }
  }

  private global::System.IntPtr SwigDirectorbefore_delete(global::System.IntPtr ctx, string path, global::System.IntPtr value, string reference) {
    try {
      return ResultPair.getCPtr(before_delete(new Context(ctx, false), path, new Value(value, false), reference)).Handle;
    } catch (Exception) {
      return ResultPair.getCPtr(new ResultPair(ErrorValue.HMI_E_UNEXPECTED)).Handle;
    }
  }

  private global::System.IntPtr SwigDirectorbefore_rename(global::System.IntPtr ctx, string old_path, string new_path, string reference) {
    try {
      return ResultPair.getCPtr(before_rename(new Context(ctx, false), old_path, new_path, reference)).Handle;
    } catch (Exception) {
      return ResultPair.getCPtr(new ResultPair(ErrorValue.HMI_E_UNEXPECTED)).Handle;
    }
  }

  /// <summary>
  /// Same pattern as the other callbacks, but there is no value pointer to wrap.
  /// </summary>
  private global::System.IntPtr SwigDirectoron_change(global::System.IntPtr ctx, string path, string reference) {
    try {
      return ResultPair.getCPtr(on_change(new Context(ctx, false), path, reference)).Handle;
    } catch (Exception) {
      return ResultPair.getCPtr(new ResultPair(ErrorValue.HMI_E_UNEXPECTED)).Handle;
    }
  }

  private global::System.IntPtr SwigDirectoron_delete(global::System.IntPtr ctx, string path, global::System.IntPtr value, string reference) {
    try {
      return ResultPair.getCPtr(on_delete(new Context(ctx, false), path, new Value(value, false), reference)).Handle;
    } catch (Exception) {
      return ResultPair.getCPtr(new ResultPair(ErrorValue.HMI_E_UNEXPECTED)).Handle;
    }
  }

  private global::System.IntPtr SwigDirectoron_rename(global::System.IntPtr ctx, string old_path, string new_path, string reference) {
    try {
      return ResultPair.getCPtr(on_rename(new Context(ctx, false), old_path, new_path, reference)).Handle;
    } catch (Exception) {
      return ResultPair.getCPtr(new ResultPair(ErrorValue.HMI_E_UNEXPECTED)).Handle;
    }
  }

  /// <summary>
  /// Delegate shapes mirror the callback signatures, passing native objects as IntPtr. Shapes 0, 1
  /// and 4 are identical, as are 2 and 5, but each hook keeps its own type to line up with its own
  /// slot in director_connect.
  /// </summary>
  internal delegate IntPtr SwigDelegateITcHmiSrvConfigListener_0(IntPtr ctx, string path, IntPtr value, string reference);
  internal delegate IntPtr SwigDelegateITcHmiSrvConfigListener_1(IntPtr ctx, string path, IntPtr value, string reference);
  internal delegate IntPtr SwigDelegateITcHmiSrvConfigListener_2(IntPtr ctx, string old_path, string new_path, string reference);
  internal delegate IntPtr SwigDelegateITcHmiSrvConfigListener_3(IntPtr ctx, string path, string reference);
  internal delegate IntPtr SwigDelegateITcHmiSrvConfigListener_4(IntPtr ctx, string path, IntPtr value, string reference);
  internal delegate IntPtr SwigDelegateITcHmiSrvConfigListener_5(IntPtr ctx, string old_path, string new_path, string reference);

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private HandleRef swigCPtr;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvConfigListener_0 swigDelegate0;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvConfigListener_1 swigDelegate1;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvConfigListener_2 swigDelegate2;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvConfigListener_3 swigDelegate3;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvConfigListener_4 swigDelegate4;
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private SwigDelegateITcHmiSrvConfigListener_5 swigDelegate5;

  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes0 = new Type[] { typeof(Context), typeof(string), typeof(Value), typeof(string) };
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes1 = new Type[] { typeof(Context), typeof(string), typeof(Value), typeof(string) };
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes2 = new Type[] { typeof(Context), typeof(string), typeof(string), typeof(string) };
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes3 = new Type[] { typeof(Context), typeof(string), typeof(string) };
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes4 = new Type[] { typeof(Context), typeof(string), typeof(Value), typeof(string) };
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static Type[] swigMethodTypes5 = new Type[] { typeof(Context), typeof(string), typeof(string), typeof(string) };
}

}
