using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TcHmiSrv
{
    /// <summary>
    /// Time span object, compatible with the TwinCAT HMI API.
	/// </summary>
    [Obsolete("Type 'TcHmiSrv.Timespan' is obsolete. Use type 'System.TimeSpan' instead.")]
    public class Timespan : IEquatable<Timespan>, IDisposable
	{
        /// <summary>
        /// True only when this wrapper created the native timespan. Dispose frees native memory
        /// only then.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool swigCMemOwn;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		HandleRef swigCPtr;

		public bool Equals(Timespan other)
		{
			return this == other;
		}

		internal Timespan(IntPtr cPtr, bool cMemoryOwn) {
			swigCMemOwn = cMemoryOwn;
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(Timespan obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		~Timespan() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// The lock and the cleared owner flag make the native delete happen at most once
			// across Dispose and the finalizer.
			lock(this) {
				if (swigCPtr.Handle != IntPtr.Zero) {
					if (swigCMemOwn) {
						swigCMemOwn = false;
						TcHmiSrvExtPINVOKE.delete_Timespan(swigCPtr);
					}
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
			}
		}

        /// <summary>
        /// Create timespan with a zero value
        /// </summary>
        public Timespan() : this(TcHmiSrvExtPINVOKE.new_Timespan__SWIG_0(), true) {
        }

        /// <summary>
        /// Create timespan with the given value
        /// </summary>
        /// <param name="nanoseconds">nano seconds</param>
        public Timespan(long nanoseconds) : this(TcHmiSrvExtPINVOKE.new_Timespan__SWIG_1(nanoseconds), true) {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">the timespan object which will be copied</param>
        public Timespan(Timespan other) : this(TcHmiSrvExtPINVOKE.new_Timespan__SWIG_2(Timespan.getCPtr(other)), true) {
			// A failed native copy is rethrown here as the pending exception.
			if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        public int Seconds {
            get {
                // Convert.ToInt32 throws OverflowException when the native value does not fit in
                // an int.
                int ret = Convert.ToInt32(TcHmiSrvExtPINVOKE.Timespan_Seconds_get(swigCPtr));
                return ret;
            } 
        }

        public long Milliseconds {
            get {
                long ret = TcHmiSrvExtPINVOKE.Timespan_Milliseconds_get(swigCPtr);
                return ret;
            } 
        }

        public long Nanoseconds {
            get {
                long ret = TcHmiSrvExtPINVOKE.Timespan_Nanoseconds_get(swigCPtr);
                return ret;
            } 
        }

        public static bool operator ==(Timespan current, Timespan other)
        {
            if ((object) current == null) return (object) other == null;
            if ((object) other == null) return false;
            // Equality uses only Nanoseconds, the finest unit exposed.
            return current.Nanoseconds == other.Nanoseconds;
        }

        public static bool operator !=(Timespan current, Timespan other)
        {
            return !(current == other);
        }

        /// <summary>
        /// Casts a .NET timespan value <c>from</c> a TcHmiSrvTimespan.
        /// </summary>
        /// <param name="value">Value to cast from</param>
        /// <returns>.NET timespan</returns>
        public static implicit operator TimeSpan(Timespan value)
        {
            // A TimeSpan tick is 100 ns, so nanosecond detail below that is not representable. For
            // example, 1 ms = 1,000,000 ns = 10,000 ticks.
            return new TimeSpan(TcHmiSrv.Conversions.Temporal.NanosecondsToTicks(value.Nanoseconds));
        }

        /// <summary>
        /// Casts a .NET timespan value <c>to</c> a TcHmiSrvTimespan.
        /// </summary>
        /// <param name="value">Value to cast to</param>
        /// <returns>.NET timespan</returns>
        public static implicit operator Timespan(TimeSpan value)
        {
            // Every conversion allocates a new owned native timespan.
            return new Timespan(TcHmiSrv.Conversions.Temporal.TicksToNanoseconds(value.Ticks));
        }

    }
}
