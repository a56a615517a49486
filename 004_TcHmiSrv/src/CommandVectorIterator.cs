/*
 * Wraps a native iterator over a command vector so that managed code can walk, compare and read
 * the elements of a CommandGroup. Each wrapper holds a native pointer and an ownership flag, and
 * Dispose or the finalizer deletes the native iterator only when that flag is set. The ++ and --
 * operators and the copy constructor create new owning wrappers. Current and get_by_index return
 * commands marked as not owning their native data.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;

namespace TcHmiSrv {
  public class CommandVectorIterator : IEquatable<CommandVectorIterator>, IDisposable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private HandleRef swigCPtr;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected bool swigCMemOwn;

    /// <summary>
    /// Determines whether this instance and another specified command vector object have the same value.
    /// </summary>
    /// <param name="other">Command to compare to this instance.</param>
    /// <returns>true if the value of the <paramref name="other"/> parameter 
    /// is the same as the value of this instance; otherwise, false.</returns>
    public bool Equals(CommandVectorIterator other)
    {
        return this == other;
    }

    /// <summary>
    /// cMemoryOwn decides whether Dispose deletes the native iterator: BeginVector and EndVector
    /// pass false, while find and the step operators pass true.
    /// </summary>
    internal CommandVectorIterator(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(CommandVectorIterator obj) {
      return ReferenceEquals(obj, null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Frees an owned native iterator that was never disposed explicitly.
    /// </summary>
    ~CommandVectorIterator() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      lock(this) {
        // Ownership is dropped before the native delete and the handle is zeroed after it, so a
        // repeat call deletes nothing.
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            TcHmiSrvExtPINVOKE.delete_CommandVectorIterator(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// Default constructor. Uses default value.
    /// </summary>
    public CommandVectorIterator() : this(TcHmiSrvExtPINVOKE.new_CommandVectorIterator__SWIG_0(), true) {
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public CommandVectorIterator(CommandVectorIterator other) : this(TcHmiSrvExtPINVOKE.new_CommandVectorIterator__SWIG_1(CommandVectorIterator.getCPtr(other)), true) {
      if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
    }

    public static bool operator !=(CommandVectorIterator current, CommandVectorIterator other)
    {
        // Null references are handled without a native call; two non-null iterators go to the
        // native inequality check, so the result depends on the native side and not on wrapper
        // identity.
        if (ReferenceEquals(current, null))
            return !ReferenceEquals(other, null);
        if (ReferenceEquals(other, null))
            return true;

        bool ret = TcHmiSrvExtPINVOKE.CommandVectorIterator___inequal__(CommandVectorIterator.getCPtr(current), CommandVectorIterator.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
    }

    public static bool operator ==(CommandVectorIterator current, CommandVectorIterator other)
    {
        if (ReferenceEquals(current, null))
            return ReferenceEquals(other, null);
        if (ReferenceEquals(other, null))
            return false;

        bool ret = TcHmiSrvExtPINVOKE.CommandVectorIterator___equal__(CommandVectorIterator.getCPtr(current), CommandVectorIterator.getCPtr(other));
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        return ret;
    }

    /// <summary>
    /// Passes diff straight to the native call with no managed range check; the returned command is
    /// marked as not owning its native data.
    /// </summary>
    public Command get_by_index(uint diff) {
      Command ret = new Command(TcHmiSrvExtPINVOKE.CommandVectorIterator_get_by_index(swigCPtr, diff), false);
      return ret;
    }

    /// <summary>
    /// Returns a new owning wrapper for the stepped position. With x++ or ++x, C# assigns that
    /// result back to the variable, and the old wrapper is left to be disposed or finalized.
    /// </summary>
    public static CommandVectorIterator operator ++(CommandVectorIterator it) {
      CommandVectorIterator ret = new CommandVectorIterator(TcHmiSrvExtPINVOKE.CommandVectorIterator___preincr__(CommandVectorIterator.getCPtr(it)), true);
      if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static CommandVectorIterator operator --(CommandVectorIterator it) {
      CommandVectorIterator ret = new CommandVectorIterator(TcHmiSrvExtPINVOKE.CommandVectorIterator___predecr__(CommandVectorIterator.getCPtr(it)), true);
      if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public Command Current {
      get {
        // A new non-owning Command wrapper is created on each read.
        Command ret = new Command(TcHmiSrvExtPINVOKE.CommandVectorIterator_Current_get(swigCPtr), false);
        return ret;
      } 
    }

  }

}
