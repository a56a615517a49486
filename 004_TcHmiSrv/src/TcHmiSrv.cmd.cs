/*
 * Wraps a native command and exposes its name, values, options and result fields through
 * platform-invoke calls. The public constructors create a native command that this wrapper owns,
 * while the internal constructor can also wrap an existing one without taking ownership. The copy
 * constructor, equality and swap run on the native side and rethrow any pending native exception
 * afterwards. Members that return Value or CommandMapper build a non-owning wrapper on each read,
 * or return null when the native pointer is zero.
 */
namespace TcHmiSrv {
    using System;
    using System.Runtime.InteropServices;
    
    public class Command : IObject, System.IEquatable<Command> {
      /// <summary>
      /// Passing this object into HandleRef keeps the wrapper alive while a native call still uses
      /// the pointer.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private HandleRef swigCPtr;

      public bool Equals(Command other)
      {
        return this == other;
      }
      /// <summary>
      /// The base class receives the pointer converted to its own type, while this class keeps the
      /// derived pointer. The ownership flag decides whether Dispose deletes the native command.
      /// </summary>
      internal Command(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.Command_SWIGUpcast(cPtr), cMemoryOwn) {
        swigCPtr = new HandleRef(this, cPtr);
      }

      /// <summary>
      /// A null command becomes a zero handle, so native calls receive a null pointer.
      /// </summary>
      internal static HandleRef getCPtr(Command obj) {
        return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
      }

      /// <summary>
      /// Runs under a lock on this instance. The ownership flag is cleared before deletion and the
      /// handle is zeroed afterwards, so a repeated call is a no-op. The base class then releases
      /// its own part.
      /// </summary>
      protected override void Dispose(bool disposing) {
        lock(this) {
          if (swigCPtr.Handle != IntPtr.Zero) {
            if (swigCMemOwn) {
              swigCMemOwn = false;
              TcHmiSrvExtPINVOKE.delete_Command(swigCPtr);
            }
            swigCPtr = new HandleRef(null, IntPtr.Zero);
          }
          base.Dispose(disposing);
        }
      }

      public Command() : this(TcHmiSrvExtPINVOKE.new_Command__SWIG_0(), true) {
      }

      public Command(string name) : this(TcHmiSrvExtPINVOKE.new_Command__SWIG_1(name), true) {
      }

      /// <summary>
      /// Builds a separate native command from other, owned by this wrapper. A native error during
      /// the copy is rethrown here.
      /// </summary>
      public Command(Command other) : this(TcHmiSrvExtPINVOKE.new_Command__SWIG_2(Command.getCPtr(other)), true) {
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
      }

      /// <summary>
      /// Two nulls are equal and a single null is unequal. Otherwise the native comparison decides.
      /// </summary>
      public static bool operator ==(Command current, Command other) {
        if ((object)current == null)
          return (object)other == null;
        else if ((object)other == null)
          return false;
    
        bool ret = TcHmiSrvExtPINVOKE.Command___equal__(Command.getCPtr(current), Command.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      }
    
      /// <summary>
      /// Handles nulls itself and otherwise calls a separate native inequality instead of negating
      /// ==.
      /// </summary>
      public static bool operator !=(Command current, Command other) {
        if ((object)current == null)
          return (object)other != null;
        else if ((object)other == null)
          return true;
    
        bool ret = TcHmiSrvExtPINVOKE.Command___inequal__(Command.getCPtr(current), Command.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      }

      /// <summary>
      /// Exchanges contents with other on the native side and returns the native result flag.
      /// </summary>
      public bool swap(Command other) {
        bool ret = TcHmiSrvExtPINVOKE.Command_swap(swigCPtr, Command.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      }

      public string Name { 
        set {
          TcHmiSrvExtPINVOKE.Command_Name_set(swigCPtr, value);
        }
        get {   
          string ret = TcHmiSrvExtPINVOKE.Command_Name_get(swigCPtr);
          return ret;
        } 
      }

      /// <summary>
      /// Mapping, Domain and Path have no setter here; their values come only from the native
      /// command.
      /// </summary>
      public string Mapping { get {   
          string ret = TcHmiSrvExtPINVOKE.Command_Mapping_get(swigCPtr);
          return ret;
        }
      }

      public string Domain { get {    
          string ret = TcHmiSrvExtPINVOKE.Command_Domain_get(swigCPtr);
          return ret;
        } 
      }

      public CommandOption Options { 
        set {
          // The enum crosses the native boundary as its int value, so both sides must share the
          // numbering.
          TcHmiSrvExtPINVOKE.Command_Options_set(swigCPtr, (int)value);
        }
        get {   
          CommandOption ret = (CommandOption)TcHmiSrvExtPINVOKE.Command_Options_get(swigCPtr);
          return ret;
        } 
      }

      public ErrorValue Result { get {    
          // Read-only. The native int is cast to ErrorValue without a range check, so an unknown
          // code becomes an unnamed enum value.
          ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.Command_Result_get(swigCPtr);
          return ret;
        } 
      }

      public uint ExtensionResult { 
        set {
          TcHmiSrvExtPINVOKE.Command_ExtensionResult_set(swigCPtr, value);
        }
        get {   
          uint ret = TcHmiSrvExtPINVOKE.Command_ExtensionResult_get(swigCPtr);
          return ret;
        } 
      }

      public string ResultString { 
        set {
          TcHmiSrvExtPINVOKE.Command_ResultString_set(swigCPtr, value);
        }
        get {   
          string ret = TcHmiSrvExtPINVOKE.Command_ResultString_get(swigCPtr);
          return ret;
        } 
      }

      public Value ReadValue { 
        set {
          // Passes the given Value's native pointer; a null Value becomes a zero pointer through
          // getCPtr.
          TcHmiSrvExtPINVOKE.Command_ReadValue_set(swigCPtr, Value.getCPtr(value));
        }
        get {   
          IntPtr cPtr = TcHmiSrvExtPINVOKE.Command_ReadValue_get(swigCPtr);
          // A zero pointer yields null. Otherwise a new wrapper with ownership false is created on
          // every read, so two reads return different managed objects.
          Value ret = (cPtr == IntPtr.Zero) ? null : new Value(cPtr, false);
          return ret;
        } 
      }

      public Value WriteValue { 
        set {
          TcHmiSrvExtPINVOKE.Command_WriteValue_set(swigCPtr, Value.getCPtr(value));
        }
        get {   
          IntPtr cPtr = TcHmiSrvExtPINVOKE.Command_WriteValue_get(swigCPtr);
          Value ret = (cPtr == IntPtr.Zero) ? null : new Value(cPtr, false);
          return ret;
        } 
      }

      public bool HasSymbolOptions { get {    
          bool ret = TcHmiSrvExtPINVOKE.Command_HasSymbolOptions_get(swigCPtr);
          return ret;
        } 
      }

      public Value SymbolOptions { get {    
          // Returns null for a zero pointer. HasSymbolOptions reports presence through a separate
          // native flag; HasPaging and Paging follow the same split.
          IntPtr cPtr = TcHmiSrvExtPINVOKE.Command_SymbolOptions_get(swigCPtr);
          Value ret = (cPtr == IntPtr.Zero) ? null : new Value(cPtr, false);
          return ret;
        } 
      }

      public bool HasPaging { get {    
          bool ret = TcHmiSrvExtPINVOKE.Command_HasPaging_get(swigCPtr);
          return ret;
        } 
      }

      public Value Paging { get {  
          IntPtr cPtr = TcHmiSrvExtPINVOKE.Command_Paging_get(swigCPtr);
          Value ret = (cPtr == IntPtr.Zero) ? null : new Value(cPtr, false);
          return ret;
        } 
      }
      
      public string CustomerData { 
        set {
          TcHmiSrvExtPINVOKE.Command_CustomerData_set(swigCPtr, value);
        }
        get {   
          string ret = TcHmiSrvExtPINVOKE.Command_CustomerData_get(swigCPtr);
          return ret;
        } 
      }

      public string Path { get {    
          string ret = TcHmiSrvExtPINVOKE.Command_Path_get(swigCPtr);
          return ret;
        } 
      }

      public bool Changed { 
        set {
          // Writes the flag straight into the native command; nothing on the managed side tracks
          // changes.
          TcHmiSrvExtPINVOKE.Command_Changed_set(swigCPtr, value);
        }
        get {   
          bool ret = TcHmiSrvExtPINVOKE.Command_Changed_get(swigCPtr);
          return ret;
        } 
      }

      public bool IsSet { get {    
          bool ret = TcHmiSrvExtPINVOKE.Command_IsSet_get(swigCPtr);
          return ret;
        } 
      }
      
      /// <summary>
      /// Internal: builds a fresh non-owning CommandMapper on each read, or returns null for a zero
      /// pointer.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal CommandMapper Mapper { get {   
          IntPtr cPtr = TcHmiSrvExtPINVOKE.Command_Mapper_get(swigCPtr);
          CommandMapper ret = (cPtr == IntPtr.Zero) ? null : new CommandMapper(cPtr, false);
          return ret;
        } 
      }
    }
}
