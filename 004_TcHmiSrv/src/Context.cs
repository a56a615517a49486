using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;

namespace TcHmiSrv {

  /// <summary>
  /// Wraps a native request context. Unlike the other wrappers here, equality is computed in
  /// managed code, field by field.
  /// </summary>
  public class Context : IEquatable<Context>, IDisposable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private HandleRef swigCPtr;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected bool swigCMemOwn;

    /// <summary>
    /// Determines whether this instance and another specified context object have the same value.
    /// </summary>
    /// <param name="other">Context to compare to this instance.</param>
    /// <returns>true if the value of the <paramref name="other"/> parameter 
    /// is the same as the value of this instance; otherwise, false.</returns>
    public bool Equals(Context other)
    {
        return this == other;
    }

    internal Context(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Context obj) {
      return ReferenceEquals(obj, null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    ~Context() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            TcHmiSrvExtPINVOKE.delete_Context(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// Default constructor. Uses default value.
    /// </summary>
    public Context() : this(TcHmiSrvExtPINVOKE.new_Context__SWIG_0(), true) {
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public Context(Context other) : this(TcHmiSrvExtPINVOKE.new_Context__SWIG_1(Context.getCPtr(other)), true) {
      if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    }

    public Session Session {
      set {
        TcHmiSrvExtPINVOKE.Context_Session_set(swigCPtr, Session.getCPtr(value));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
      } 
      get {
        // Every read creates a new, non-owning Session wrapper, even when the native session is
        // unset.
        Session ret = new Session(TcHmiSrvExtPINVOKE.Context_Session_get(swigCPtr), false);
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
      } 
    }

    public RequestType RequestType {
      set {
        // The enum crosses to the native side as its int value.
        TcHmiSrvExtPINVOKE.Context_RequestType_set(swigCPtr, (int)value);
      } 
      get {
        RequestType ret = (RequestType)TcHmiSrvExtPINVOKE.Context_RequestType_get(swigCPtr);
        return ret;
      } 
    }

    public string Domain {
      set {
        TcHmiSrvExtPINVOKE.Context_Domain_set(swigCPtr, value);
      } 
      get {
        string ret = TcHmiSrvExtPINVOKE.Context_Domain_get(swigCPtr);
        return ret;
      } 
    }

    public uint Hash {
      set {
        TcHmiSrvExtPINVOKE.Context_Hash_set(swigCPtr, value);
      } 
      get {
        uint ret = TcHmiSrvExtPINVOKE.Context_Hash_get(swigCPtr);
        return ret;
      } 
    }

    public uint SubscriptionId {
      set {
        TcHmiSrvExtPINVOKE.Context_SubscriptionId_set(swigCPtr, value);
      } 
      get {
        uint ret = TcHmiSrvExtPINVOKE.Context_SubscriptionId_get(swigCPtr);
        return ret;
      } 
    }

    /// <summary>
    /// Determines whether two context objects are considered equal. 
    /// To be equal, the hashes, subscription IDs, domains, request types and sessions need be equal.
    /// </summary>
    public static bool operator ==(Context current, Context other)
    {
        if (ReferenceEquals(current, null))
            return ReferenceEquals(other, null);
        if (ReferenceEquals(other, null))
            return false;

        // The comparison stops at the first field that differs, so Session is read only when all
        // other fields match. Domain uses ordinal string equality, where two null values are
        // equal.
        return current.Hash == other.Hash &&
               current.SubscriptionId == other.SubscriptionId &&
               current.RequestType == other.RequestType &&
               string.Equals(current.Domain, other.Domain) &&
               current.Session == other.Session;
    }

    /// <summary>
    /// Determines whether two context objects are considered unequal. 
    /// To be equal, the hashes, subscription IDs, domains, request types and sessions need be equal.
    /// </summary>
    public static bool operator !=(Context current, Context other)
    {
        // Defined as the exact negation of ==, so the two operators can never disagree.
        return !(current == other);
    }

    internal void swap(Context other){
      // Uses the overloaded ==, which settles null in managed code without reading any property.
      if (other == null)
        throw new ArgumentNullException("other");

      // Only the managed handles and ownership flags are exchanged; no native call is made. The
      // ownership flags move with their handles, so each native object is still deleted by exactly
      // one wrapper.
      var cCpt = this.swigCPtr;
      var cMem = this.swigCMemOwn;
      this.swigCPtr = other.swigCPtr;
      this.swigCMemOwn = other.swigCMemOwn;
      other.swigCPtr = cCpt;
      other.swigCMemOwn = cMem;
    }
  }
}
