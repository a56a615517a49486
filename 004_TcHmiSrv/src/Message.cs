/*
 * Wraps a native message with a severity, name, domain, raise time and parameters, on top of the
 * Localizable base. The typed pointer stays here, while the base holds the pointer from
 * Message_SWIGUpcast. Dispose deletes the native message only when this wrapper owns it, and then
 * disposes the base. Comparison and swap run natively, and calls that can fail rethrow the pending
 * native exception.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;

namespace TcHmiSrv
{
    public class Message : Localizable, IEquatable<Message>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HandleRef swigCPtr;

        /// <summary>
        /// Determines whether this instance and another specified message object have the same value.
        /// </summary>
        /// <param name="other">Message to compare to this instance.</param>
        /// <returns>true if the value of the <paramref name="other"/> parameter 
        /// is the same as the value of this instance; otherwise, false.</returns>
        public bool Equals(Message other)
        {
            return this == other;
        }

        /// <summary>
        /// The base gets the upcast pointer, and this class keeps the message pointer for its own
        /// native calls.
        /// </summary>
        internal Message(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.Message_SWIGUpcast(cPtr), cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(Message obj)
        {
            // Null maps to a zero handle so that it can be passed to native code.
            return ReferenceEquals(obj, null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    // Ownership is cleared before the delete and the handle is zeroed after it, so
                    // only the first Dispose deletes; the base is always disposed under the same
                    // lock.
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        TcHmiSrvExtPINVOKE.delete_Message(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                base.Dispose(disposing);
            }
        }

        public Message() : this(TcHmiSrvExtPINVOKE.new_Message__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Severity is passed as its int value. The native constructor builds the message for the
        /// given context and name, and failures surface as the pending exception.
        /// </summary>
        public Message(Context ctx, Severity severity, string name) : this(TcHmiSrvExtPINVOKE.new_Message__SWIG_1(Context.getCPtr(ctx), (int)severity, name), true)
        {
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        public Message(Message other) : this(TcHmiSrvExtPINVOKE.new_Message__SWIG_2(getCPtr(other)), true)
        {
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        public static bool operator ==(Message current, Message other)
        {
            // Null is handled on the managed side, so two nulls are equal and one null is unequal
            // without any native call.
            if (ReferenceEquals(current, null))
                return ReferenceEquals(other, null);
            if (ReferenceEquals(other, null))
                return false;

            bool ret = TcHmiSrvExtPINVOKE.Message___equal__(getCPtr(current), getCPtr(other));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public static bool operator !=(Message current, Message other)
        {
            if (ReferenceEquals(current, null))
                return !ReferenceEquals(other, null);
            if (ReferenceEquals(other, null))
                return true;

            bool ret = TcHmiSrvExtPINVOKE.Message___inequal__(getCPtr(current), getCPtr(other));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool swap(Message arg0)
        {
            // Swaps contents natively and returns the native result; the managed handles stay as
            // they were.
            bool ret = TcHmiSrvExtPINVOKE.Message_swap(swigCPtr, getCPtr(arg0));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsSet
        {
            get
            {
                bool ret = TcHmiSrvExtPINVOKE.Message_IsSet_get(swigCPtr);
                return ret;
            }
        }

        public Timestamp TimeRaised
        {
            get
            {
                // Each read wraps the native raise time in a new Timestamp marked as not owning
                // it.
                Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Message_TimeRaised_get(swigCPtr), false);
                if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Message_TimeRaised_set(swigCPtr, Timestamp.getCPtr(value));
                if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            }
        }

        public Severity Severity
        {
            get
            {
                // The native int is cast to Severity without checking that it names a defined
                // member.
                Severity ret = (Severity)TcHmiSrvExtPINVOKE.Message_Severity_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Message_Severity_set(swigCPtr, (int)value);
            }
        }

        public Value Parameters
        {
            get
            {
                // Get-only, and unlike Event.Payload there is no zero-pointer check, so a non-null
                // Value wrapper is always returned.
                Value ret = new Value(TcHmiSrvExtPINVOKE.Message_Parameters_get(swigCPtr), false);
                return ret;
            }
        }

        public string Name
        {
            get
            {
                string ret = TcHmiSrvExtPINVOKE.Message_Name_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Message_Name_set(swigCPtr, value);
            }
        }

        public string Domain
        {
            get
            {
                string ret = TcHmiSrvExtPINVOKE.Message_Domain_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Message_Domain_set(swigCPtr, value);
            }
        }

        public ValueType Type
        {
            get
            {
                // Read-only, and cast from the native int with no range check.
                ValueType ret = (ValueType)TcHmiSrvExtPINVOKE.Message_Type_get(swigCPtr);
                return ret;
            }
        }
    }
}
