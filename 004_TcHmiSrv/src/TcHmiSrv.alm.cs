/*
 * Wraps a native alarm so managed code can create, copy, compare and edit it through
 * platform-invoke calls. Each instance holds a handle to the native alarm, and the base class
 * keeps a flag saying whether disposal must delete that alarm. Constructors, comparisons, swap and
 * timestamp access check for a pending native exception right after the call and rethrow it in
 * managed code. Property accessors read or write the native fields directly, so no value is cached
 * on the managed side.
 */
namespace TcHmiSrv {
    using System;
    using System.Runtime.InteropServices;
    
    public class Alarm : Localizable, System.IEquatable<Alarm> {
      /// <summary>
      /// Passing this object into HandleRef keeps the wrapper from being collected while a native
      /// call is still using the pointer.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private HandleRef swigCPtr;

      /// <summary>
      /// Delegates to the == operator, so equality is decided by the native comparison rather than
      /// by reference.
      /// </summary>
      public bool Equals(Alarm other)
      {
        return this == other;
      }
      /// <summary>
      /// The base class receives the pointer converted to its own type, while this class keeps the
      /// original pointer, so base and derived calls each get the address they expect. The
      /// ownership flag decides whether Dispose deletes the native alarm.
      /// </summary>
      internal Alarm(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.Alarm_SWIGUpcast(cPtr), cMemoryOwn) {
        swigCPtr = new HandleRef(this, cPtr);
      }

      /// <summary>
      /// A null alarm maps to a zero handle, so native calls receive a null pointer instead of
      /// failing in managed code.
      /// </summary>
      internal static HandleRef getCPtr(Alarm obj) {
        return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
      }

      /// <summary>
      /// Runs under a lock on this instance. Clearing the ownership flag before deleting and
      /// zeroing the handle afterwards make a second call a no-op. The base class then releases its
      /// own part.
      /// </summary>
      protected override void Dispose(bool disposing) {
        lock(this) {
          if (swigCPtr.Handle != IntPtr.Zero) {
            if (swigCMemOwn) {
              swigCMemOwn = false;
              TcHmiSrvExtPINVOKE.delete_Alarm(swigCPtr);
            }
            swigCPtr = new HandleRef(null, IntPtr.Zero);
          }
          base.Dispose(disposing);
        }
      }

      public Alarm() : this(TcHmiSrvExtPINVOKE.new_Alarm__SWIG_0(), true) {
      }

      /// <summary>
      /// An error raised by the native constructor is stored as pending and rethrown here, after
      /// the wrapper has been built.
      /// </summary>
      public Alarm(Context ctx, string name) : this(TcHmiSrvExtPINVOKE.new_Alarm__SWIG_1(Context.getCPtr(ctx), name), true) {
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
      }

      public Alarm(Alarm other) : this(TcHmiSrvExtPINVOKE.new_Alarm__SWIG_2(Alarm.getCPtr(other)), true) {
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
      }

      /// <summary>
      /// Null cases are settled by reference checks first: two nulls are equal and a single null is
      /// unequal. Otherwise the native equality decides.
      /// </summary>
      public static bool operator ==(Alarm current, Alarm other) {
        if ((object)current == null)
          return (object)other == null;
        else if ((object)other == null)
          return false;
    
        bool ret = TcHmiSrvExtPINVOKE.Alarm___equal__(Alarm.getCPtr(current), Alarm.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      }
    
      /// <summary>
      /// Handles nulls itself and otherwise calls a separate native inequality instead of negating
      /// ==.
      /// </summary>
      public static bool operator !=(Alarm current, Alarm other) {
        if ((object)current == null)
          return (object)other != null;
        else if ((object)other == null)
          return true;
    
        bool ret = TcHmiSrvExtPINVOKE.Alarm___inequal__(Alarm.getCPtr(current), Alarm.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      }

      /// <summary>
      /// Exchanges contents with arg0 on the native side and returns the native result flag.
      /// </summary>
      public bool swap(Alarm arg0) {
        bool ret = TcHmiSrvExtPINVOKE.Alarm_swap(swigCPtr, Alarm.getCPtr(arg0));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      }

      public bool IsSet { get {
          bool ret = TcHmiSrvExtPINVOKE.Alarm_IsSet_get(swigCPtr);
          return ret;
        } 
      }

      public int Id { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_Id_set(swigCPtr, value);
        }
        get {   
          int ret = TcHmiSrvExtPINVOKE.Alarm_Id_get(swigCPtr);
          return ret;
        } 
      }

      public Severity Severity { 
        set {
          // The enum crosses the native boundary as its int value, so both sides must use the same
          // numbering. AlarmState and ConfirmationState work the same way.
          TcHmiSrvExtPINVOKE.Alarm_Severity_set(swigCPtr, (int)value);
        }
        get {   
          Severity ret = (Severity)TcHmiSrvExtPINVOKE.Alarm_Severity_get(swigCPtr);
          return ret;
        } 
      }

      public Timestamp TimeRaised { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_TimeRaised_set(swigCPtr, Timestamp.getCPtr(value));
          if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }
        get {   
          // The pointer is wrapped with ownership false, the flag that in Dispose prevents
          // deletion, so keep the alarm alive while the timestamp is in use. TimeCleared and
          // TimeConfirmed behave the same.
          Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Alarm_TimeRaised_get(swigCPtr), false);
          if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        } 
      }

      public Timestamp TimeCleared { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_TimeCleared_set(swigCPtr, Timestamp.getCPtr(value));
          if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }
        get {   
          Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Alarm_TimeCleared_get(swigCPtr), false);
          if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        } 
      }

      public Timestamp TimeConfirmed { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_TimeConfirmed_set(swigCPtr, Timestamp.getCPtr(value));
          if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }
        get {   
          Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Alarm_TimeConfirmed_get(swigCPtr), false);
          if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        } 
      }

      public AlarmState AlarmState { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_AlarmState_set(swigCPtr, (int)value);
        }
        get {   
          AlarmState ret = (AlarmState)TcHmiSrvExtPINVOKE.Alarm_AlarmState_get(swigCPtr);
          return ret;
        } 
      }

      public AlarmConfirmationState ConfirmationState { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_ConfirmationState_set(swigCPtr, (int)value);
        }
        get {   
          AlarmConfirmationState ret = (AlarmConfirmationState)TcHmiSrvExtPINVOKE.Alarm_ConfirmationState_get(swigCPtr);
          return ret;
        } 
      }

      /// <summary>
      /// Marked obsolete with error set, so any call fails to compile. It only forwards to
      /// AlarmState.
      /// </summary>
      [Obsolete("Method 'Alarm.alarm_state' is obsolete. Use property 'Alarm.AlarmState' instead.", true)]
      public AlarmState alarm_state() {
        return AlarmState;
      }

      public Value Parameters { get {
          // Get-only. The returned Value wraps the native pointer with ownership false, as the
          // timestamps do.
          Value ret = new Value(TcHmiSrvExtPINVOKE.Alarm_Parameters_get(swigCPtr), false);
          return ret;
        } 
      }

      public string Name { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_Name_set(swigCPtr, value);
        }
        get {   
          string ret = TcHmiSrvExtPINVOKE.Alarm_Name_get(swigCPtr);
          return ret;
        } 
      }

      public string Domain { 
        set {
          TcHmiSrvExtPINVOKE.Alarm_Domain_set(swigCPtr, value);
        }
        get {   
          string ret = TcHmiSrvExtPINVOKE.Alarm_Domain_get(swigCPtr);
          return ret;
        } 
      }

      public ValueType Type { get {
          // Read-only: the native int is cast straight to ValueType without a range check.
          ValueType ret = (ValueType)TcHmiSrvExtPINVOKE.Alarm_Type_get(swigCPtr);
          return ret;
        } 
      }
    }
}
