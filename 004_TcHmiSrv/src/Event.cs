/*
 * Wraps a native event object, reached through TcHmiSrvExtPINVOKE, that carries a name, a domain,
 * a receive time, an optional session and an optional payload. It keeps a typed native pointer
 * while its IObject base holds the upcast one, and Dispose deletes the native event only when the
 * wrapper owns it. Equality and swap are done natively, and calls that can fail rethrow the
 * pending native exception once they return.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace TcHmiSrv
{
    public class Event : IObject, IEquatable<Event> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HandleRef swigCPtr;

        /// <summary>
        /// Determines whether this instance and another specified event object have the same value.
        /// </summary>
        /// <param name="other">Event to compare to this instance.</param>
        /// <returns>true if the value of the <paramref name="other"/> parameter 
        /// is the same as the value of this instance; otherwise, false.</returns>
        public bool Equals(Event other)
        {
            return this == other;
        }

        /// <summary>
        /// The base receives the pointer converted by Event_SWIGUpcast, and this class keeps the
        /// original for its own native calls.
        /// </summary>
        internal Event(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.Event_SWIGUpcast(cPtr), cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(Event obj)
        {
            // A null event becomes a zero handle, which is what the constructors and comparisons
            // then pass to native code.
            return ReferenceEquals(obj, null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                // Clearing the ownership flag before the delete and zeroing the handle after it
                // stops a second Dispose from deleting again; the base is disposed either way.
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        TcHmiSrvExtPINVOKE.delete_Event(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                base.Dispose(disposing);
            }
        }

        public Event() : this(TcHmiSrvExtPINVOKE.new_Event__SWIG_0(), true)
        {
        }

        public Event(Event other) : this(TcHmiSrvExtPINVOKE.new_Event__SWIG_1(getCPtr(other)), true)
        {
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Builds an event natively for the given context and name; a native failure is rethrown as
        /// the pending exception.
        /// </summary>
        public Event(Context ctx, string name) : this(TcHmiSrvExtPINVOKE.new_Event__SWIG_2(Context.getCPtr(ctx), name), true)
        {
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        public static bool operator ==(Event current, Event other)
        {
            // Managed null checks come first: null equals only null, and non-null values are
            // compared by the native equality function.
            if (ReferenceEquals(current, null))
                return ReferenceEquals(other, null);
            if (ReferenceEquals(other, null))
                return false;

            bool ret = TcHmiSrvExtPINVOKE.Event___equal__(getCPtr(current), getCPtr(other));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public static bool operator !=(Event current, Event other)
        {
            if (ReferenceEquals(current, null))
                return !ReferenceEquals(other, null);
            if (ReferenceEquals(other, null))
                return true;

            bool ret = TcHmiSrvExtPINVOKE.Event___inequal__(getCPtr(current), getCPtr(other));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool swap(Event arg0)
        {
            // Exchanges contents with arg0 natively and returns the native result; the managed
            // handles themselves are not swapped.
            bool ret = TcHmiSrvExtPINVOKE.Event_swap(swigCPtr, getCPtr(arg0));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public bool IsSet
        {
            get
            {
                bool ret = TcHmiSrvExtPINVOKE.Event_IsSet_get(swigCPtr);
                return ret;
            }
        }

        public Timestamp TimeReceived
        {
            get
            {
                // A new non-owning Timestamp wrapper is created on each read.
                Timestamp ret = new Timestamp(TcHmiSrvExtPINVOKE.Event_TimeReceived_get(swigCPtr), false);
                if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Event_TimeReceived_set(swigCPtr, Timestamp.getCPtr(value));
                if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            }
        }

        public Session Session
        {
            get
            {
                IntPtr cPtr = TcHmiSrvExtPINVOKE.Event_Session_get(swigCPtr);
                // Returns null when the event has no native session, so callers need to check
                // before using the result.
                Session ret = (cPtr == IntPtr.Zero) ? null : new Session(cPtr, false);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Event_Session_set(swigCPtr, TcHmiSrv.Session.getCPtr(value));
            }
        }

        public Value Payload
        {
            get
            {
                IntPtr cPtr = TcHmiSrvExtPINVOKE.Event_Payload_get(swigCPtr);
                // Null when there is no native payload; otherwise the wrapper is marked as not
                // owning the value.
                Value ret = (cPtr == IntPtr.Zero) ? null : new Value(cPtr, false);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Event_Payload_set(swigCPtr, Value.getCPtr(value));
            }
        }

        public string Name
        {
            get
            {
                string ret = TcHmiSrvExtPINVOKE.Event_Name_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Event_Name_set(swigCPtr, value);
            }
        }

        public string Domain
        {
            get
            {
                string ret = TcHmiSrvExtPINVOKE.Event_Domain_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.Event_Domain_set(swigCPtr, value);
            }
        }
    }
}
