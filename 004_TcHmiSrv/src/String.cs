using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TcHmiSrv
{
	/// <summary>
	/// A string encapsulates a string value as well as if it is set. Null strings are valid.
	/// </summary>
	[Obsolete("Type 'TcHmiSrv.String' is obsolete. Use type 'System.String' instead.")]
	public class String : IObject, IEquatable<String>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		HandleRef swigCPtr;

		public bool Equals(String other)
		{
			return this == other;
		}

		/// <summary>
		/// The base receives the upcast pointer. This class keeps the pointer to the derived native
		/// object for the String-specific calls.
		/// </summary>
		internal String(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.String_SWIGUpcast(cPtr), cMemoryOwn) {
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(String obj) {
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		protected override void Dispose(bool disposing) {
			lock(this) {
				// Only the first Dispose with a live handle deletes. The owner flag is cleared
				// first, so repeated or concurrent calls cannot free twice.
				if (swigCPtr.Handle != IntPtr.Zero) {
					if (swigCMemOwn) {
						swigCMemOwn = false;
						TcHmiSrvExtPINVOKE.delete_String(swigCPtr);
					}
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
				base.Dispose(disposing);
			}
		}

        /// <summary>
        /// Creates a default constructed string, with no name set (<see cref="IsSet"/> == false).
        /// </summary>
        public String() : this(TcHmiSrvExtPINVOKE.new_String__SWIG_0(), true) {
        }

        /// <summary>
        /// Creates a string with a the passed name.
        /// </summary>
        public String(string name) : this(TcHmiSrvExtPINVOKE.new_String__SWIG_1(name), true) {
        }

        /// <summary>
        /// Copy-constructor
        /// </summary>
        /// <param name="other">Another string object</param>
        public String(String other) : this(TcHmiSrvExtPINVOKE.new_String__SWIG_2(String.getCPtr(other)), true) {
        // Errors from the native copy surface as a pending exception and are rethrown here.
        if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Swaps the content of two string objects which can be used to implement an efficient move constructor
        /// </summary>
        /// <param name="arg0"></param>
        /// <returns>Returns true, if the swap was successful, otherwise false</returns>
        public bool swap(String arg0) {
            bool ret = TcHmiSrvExtPINVOKE.String_swap(swigCPtr, String.getCPtr(arg0));
            // The pending exception is checked before the result is returned, so a failure throws
            // instead of yielding false.
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Returns true, if this is a valid instance of string, otherwise false. The string
        /// <value>null</value> can be a valid (set) instance but not a valid (initialized) instance.
        /// </summary>
        public bool IsSet {
            get {
                bool ret = TcHmiSrvExtPINVOKE.String_IsSet_get(swigCPtr);
                return ret;
            }
        }

        /// <summary>
        /// Returns the name of the string or <value>null</value>
        /// </summary>
        public string Name {
            set {
                TcHmiSrvExtPINVOKE.String_Name_set(swigCPtr, value);
            }
            get {
                string ret = TcHmiSrvExtPINVOKE.String_Name_get(swigCPtr);
                return ret;
            }
        }

        public static bool operator ==(String current, String other)
        {
            if ((object) current == null) return (object) other == null;
            if ((object) other == null) return false;
            // IsSet takes part in equality, so an unset String and a set String whose Name is null
            // are not equal.
            return current.IsSet == other.IsSet && string.Equals(current.Name, other.Name);
        }

        public static bool operator !=(String current, String other)
        {
            return !(current == other);
        }

        /// <summary>
        /// Implicit cast between strings will ensure correct memory deallocation. Implicit cast is allowed in both directions.
        /// </summary>
        public static implicit operator string(String value)
        {
            // A null String throws NullReferenceException here, because Name is read from the null
            // reference.
            return value.Name;
        }

        /// <summary>
        /// Implicit cast between strings will ensure correct memory deallocation. Implicit cast is allowed in both directions.
        /// </summary>
        public static implicit operator String(string value)
        {
            // Each conversion creates a new native object owned by the returned wrapper, so
            // assigning string literals allocates native memory every time.
            return new String(value);
        }

	}
}
