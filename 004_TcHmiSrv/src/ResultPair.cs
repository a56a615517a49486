using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TcHmiSrv
{
    /// <summary>
    /// A object that represents a result and line in a result list
    /// </summary>
	public class ResultPair : IObject, IEquatable<ResultPair>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		HandleRef swigCPtr;

		public bool Equals(ResultPair other)
		{
			return this == other;
		}

		/// <summary>
		/// The base class gets the upcast pointer to the same native object. This class keeps its
		/// own pointer for the ResultPair-specific native calls.
		/// </summary>
		internal ResultPair(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.ResultPair_SWIGUpcast(cPtr), cMemoryOwn) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(ResultPair obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		/// <summary>
		/// The ownership flag is inherited and shared with the base.
		/// </summary>
		protected override void Dispose(bool disposing) {
			lock(this) {
				if (swigCPtr.Handle != IntPtr.Zero) {
					if (swigCMemOwn) {
						// The flag is cleared before deleting the derived native object and before
						// base.Dispose runs, so the delete here is the only one this override
						// issues.
						swigCMemOwn = false;
						TcHmiSrvExtPINVOKE.delete_ResultPair(swigCPtr);
					}
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
				// This runs even when the handle is already zero, so the base always gets its own
				// cleanup call.
				base.Dispose(disposing);
			}
		}

        /// <summary>
        /// Creates a default result pair, which indicates a failure
        /// </summary>
        public ResultPair() : this(TcHmiSrvExtPINVOKE.new_ResultPair__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Creates a result pair with the specified value and a default error text
        /// </summary>
        /// <param name="result">Result value of the pair</param>
        public ResultPair(ErrorValue result) : this(TcHmiSrvExtPINVOKE.new_ResultPair__SWIG_1((int)result), true)
        {
        }

        /// <summary>
        /// Creates a result pair with the specified value and text
        /// </summary>
        /// <param name="result">Result value of the pair</param>
        /// <param name="text">Result text</param>
        public ResultPair(ErrorValue result, string text) : this(TcHmiSrvExtPINVOKE.new_ResultPair__SWIG_2((int)result, text), true)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">The result pair object, which should be copied</param>
        public ResultPair(ResultPair other) : this(TcHmiSrvExtPINVOKE.new_ResultPair__SWIG_3(ResultPair.getCPtr(other)), true)
        {
            // The native copy reports failures through a pending exception instead of throwing
            // across the interop boundary. It is checked here so a failed copy throws from the
            // constructor.
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Swaps this result pair and given <paramref name="arg0"/>
        /// </summary>
        public bool swap(ResultPair arg0)
        {
            bool ret = TcHmiSrvExtPINVOKE.ResultPair_swap(swigCPtr, ResultPair.getCPtr(arg0));
            // This is checked before returning, so a failed swap throws instead of returning a
            // result.
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Result pair text. Represents the result more in detail, like an error message.
        /// </summary>
        public string Text
        {
            get
            {
                string ret = TcHmiSrvExtPINVOKE.ResultPair_Text_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.ResultPair_Text_set(swigCPtr, value);
            }
        }

        /// <summary>
        /// Result value of the pair
        /// </summary>
        public ErrorValue Result
        {
            get
            {
                ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.ResultPair_Result_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.ResultPair_Result_set(swigCPtr, (int)value);
            }
        }

        public static bool operator ==(ResultPair current, ResultPair other)
        {
            if ((object) current == null) return (object) other == null;
            if ((object) other == null) return false;
            // Equality is by value: same Result and same Text, with two null texts counting as
            // equal.
            return current.Result == other.Result && string.Equals(current.Text, other.Text);
        }

        public static bool operator !=(ResultPair current, ResultPair other)
        {
            return !(current == other);
        }

    }
}
