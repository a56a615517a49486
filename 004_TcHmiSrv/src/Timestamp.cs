using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TcHmiSrv
{
    /// <summary>
    /// Time stamp object, compatible with the TwinCAT HMI API.
    /// </summary>
    [Obsolete("Type 'TcHmiSrv.Timestamp' is obsolete. Use type 'System.DateTime' instead.")]
    public class Timestamp : IEquatable<Timestamp>, IDisposable
	{
        /// <summary>
        /// True only when this wrapper created the native timestamp. Dispose frees native memory
        /// only then.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool swigCMemOwn;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		HandleRef swigCPtr;

		public bool Equals(Timestamp other)
		{
			return this == other;
		}

		internal Timestamp(IntPtr cPtr, bool cMemoryOwn) {
			swigCMemOwn = cMemoryOwn;
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(Timestamp obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		~Timestamp() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// The lock and the cleared owner flag ensure Dispose and the finalizer delete the
			// native timestamp at most once.
			lock(this) {
				if (swigCPtr.Handle != IntPtr.Zero) {
					if (swigCMemOwn) {
						swigCMemOwn = false;
						TcHmiSrvExtPINVOKE.delete_Timestamp(swigCPtr);
					}
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
			}
		}

        /// <summary>
        /// Creates a default timestamp (Jan 1, 1970)
        /// </summary>
        public Timestamp() : this(TcHmiSrvExtPINVOKE.new_Timestamp__SWIG_0(), true) {
        }

        /// <summary>
        /// Timestamp with the passed nanoseconds value
        /// </summary>
        public Timestamp(long nanoseconds) : this(TcHmiSrvExtPINVOKE.new_Timestamp__SWIG_1(nanoseconds), true) {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Timestamp to copy values from</param>
        public Timestamp(Timestamp other) : this(TcHmiSrvExtPINVOKE.new_Timestamp__SWIG_2(Timestamp.getCPtr(other)), true) {
        // A failed native copy is rethrown here as the pending exception.
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
		}

        /// <summary>
        /// Creates a timestamp from a unix timestamp.
        /// </summary>
        /// <param name="timestamp">Unix timestamp</param>
        /// <returns>A new timestamp</returns>
        public static Timestamp from_unix_time(int timestamp) {
			// The native factory returns a new object, and this wrapper takes ownership of it. The
			// int parameter limits input to about ±2^31 seconds around the Unix epoch.
			Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Timestamp_from_unix_time(timestamp), true);
			return ret;
		}

        /// <summary>
        /// Creates a timestamp from a file time value.
        /// </summary>
        /// <param name="filetime">File time value</param>
        /// <returns>A new timestamp</returns>
        public static Timestamp from_file_time(long filetime) {
			// The returned native timestamp is owned by the new wrapper, just as in the other
			// factories.
			Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Timestamp_from_file_time(filetime), true);
			return ret;
		}

        /// <summary>
        /// Creates a timestamp from milliseconds since 1970.
        /// </summary>
        /// <param name="milliseconds">Milliseconds since 1970</param>
        /// <returns>A new timestamp</returns>
        public static Timestamp from_milliseconds(long milliseconds) {
            Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Timestamp_from_milliseconds(milliseconds), true);
            return ret;
        }

        public int Seconds {
            get {
                // Convert.ToInt32 throws OverflowException if the native seconds value exceeds the
                // int range.
                int ret = Convert.ToInt32(TcHmiSrvExtPINVOKE.Timestamp_Seconds_get(swigCPtr));
                return ret;
            }
        }

        public long Milliseconds {
            get {
                long ret = TcHmiSrvExtPINVOKE.Timestamp_Milliseconds_get(swigCPtr);
                return ret;
            } 
        }

        public long Nanoseconds {
            get {
                long ret = TcHmiSrvExtPINVOKE.Timestamp_Nanoseconds_get(swigCPtr);
                return ret;
            }
        }

        /// <summary>
        /// Returns the timestamp with current time
        /// </summary>
        [Obsolete("Property 'TcHmiSrv.Timestamp.Now' is obsolete. Use 'System.DateTime.Now' instead.'")]
        public static Timestamp Now
        {
            // DateTime.Now is local time. It passes through the implicit DateTime-to-Timestamp
            // operator, so ToUniversalNanoseconds performs the zone handling, and each read
            // allocates a new native object.
            get { return (Timestamp)DateTime.Now; }
        }

        public static bool operator ==(Timestamp current, Timestamp other)
        {
            if ((object) current == null) return (object) other == null;
            if ((object) other == null) return false;
            // Equality uses only Nanoseconds, so timestamps built through different factories
            // compare equal when they denote the same instant to the nanosecond.
            return current.Nanoseconds == other.Nanoseconds;
        }

        public static bool operator !=(Timestamp current, Timestamp other)
        {
            return !(current == other);
        }

        /// <summary>
        /// Casts a .NET DateTime value <c>from</c> a TcHmiSrvTimestamp.
        /// <para />
        /// Casting will handle all timezone conversions correctly.
        /// </summary>
        /// <param name="value">Value to cast from</param>
        /// <returns>.NET timestamp</returns>
        public static implicit operator DateTime(Timestamp value)
        {
            // The result always has Kind Utc. Callers who need local time must convert it
            // themselves.
            return new DateTime(TcHmiSrv.Conversions.Temporal.ToUniversalTicks(value), DateTimeKind.Utc);
        }

        /// <summary>
        /// Casts a .NET DateTime value <c>to</c> a TcHmiSrvTimestamp.
        /// <para />
		/// Casting will handle all timezone conversions correctly.
        /// </summary>
        /// <param name="value">Value to cast to</param>
        /// <returns>.NET timestamp</returns>
		public static implicit operator Timestamp(DateTime value)
        {
            // Each cast creates a new native timestamp owned by the returned wrapper.
            return new Timestamp(TcHmiSrv.Conversions.Temporal.ToUniversalNanoseconds(value));
        }
    }
}
