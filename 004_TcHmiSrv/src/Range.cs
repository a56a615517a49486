/*
 * Wraps a native range object through TcHmiSrvExtPINVOKE calls, keeping only a handle and an
 * ownership flag on the managed side. The bounds are read and written straight through to native
 * memory. Dispose, whether called directly or from the finalizer, deletes the native object only
 * when this wrapper owns it. Equality compares the two bounds by value rather than by reference.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TcHmiSrv
{
    /// <summary>
    /// A range with a lower and an upper bound
    /// </summary>
    [Obsolete("Type 'TcHmiSrv.Range' is obsolete.")]
    public class Range : IEquatable<Range>, IDisposable
	{
        /// <summary>
        /// When true, this wrapper must delete the native object. The flag is cleared before
        /// deleting, so a second Dispose or the finalizer does not free it again.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool swigCMemOwn;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		HandleRef swigCPtr;

		public bool Equals(Range other)
		{
			return this == other;
		}

		internal Range(IntPtr cPtr, bool cMemoryOwn) {
			swigCMemOwn = cMemoryOwn;
			// Passing this into the HandleRef keeps the wrapper alive while a native call is using
			// the pointer.
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(Range obj) {
			// A null wrapper maps to a zero handle, so native code receives a null pointer.
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		~Range() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			lock(this) {
				// Resetting the handle to zero below makes any later Dispose skip this block.
				if (swigCPtr.Handle != IntPtr.Zero) {
					if (swigCMemOwn) {
						swigCMemOwn = false;
						TcHmiSrvExtPINVOKE.delete_Range(swigCPtr);
					}
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
			}
		}

        /// <summary>
        /// Lower bound of the range
        /// </summary>
        public double Lower {
            get {
                double ret = TcHmiSrvExtPINVOKE.Range_lower_get(swigCPtr);
                return ret;
            }
            set {
                TcHmiSrvExtPINVOKE.Range_lower_set(swigCPtr, value);
            }
        }

        /// <summary>
        /// Upper bound of the range
        /// </summary>
        public double Upper {
            get {
                double ret = TcHmiSrvExtPINVOKE.Range_upper_get(swigCPtr);
                return ret;
            }
            set {
                TcHmiSrvExtPINVOKE.Range_upper_set(swigCPtr, value);
            }
        }

        /// <summary>
        /// Creates a default range
        /// </summary>
        public Range() : this(TcHmiSrvExtPINVOKE.new_Range(), true) {
        }

        /// <summary>
        /// Creates a range with the given bounds
        /// </summary>
        /// <param name="lower">Lower bound</param>
        /// <param name="upper">Upper bound</param>
        public Range(double lower, double upper) : this() {
            // Chaining to the default constructor creates the native object before these setters
            // write to it.
            Lower = lower;
            Upper = upper;
        }

        public static bool operator ==(Range current, Range other)
        {
            // Casting to object avoids calling this operator recursively.
            if ((object) current == null) return (object) other == null;
            if ((object) other == null) return false;
            // Bounds must match exactly, so (0, 1) equals (0, 1) but not (0, 1.0000001).
            return current.Lower == other.Lower && current.Upper == other.Upper;
        }

        public static bool operator !=(Range current, Range other)
        {
            return !(current == other);
        }

    }
}
