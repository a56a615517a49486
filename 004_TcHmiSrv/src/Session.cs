using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TcHmiSrv
{
    /// <summary>
    /// Encapsulates the session information
    /// </summary>
	public class Session : IEquatable<Session>, IDisposable
	{
    		/// <summary>
    		/// True only when this wrapper created the native session. With false, Dispose leaves
    		/// the native memory alone and only clears the handle.
    		/// </summary>
    		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool swigCMemOwn;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		HandleRef swigCPtr;

		public bool Equals(Session other)
		{
			return this == other;
		}

		internal Session(IntPtr cPtr, bool cMemoryOwn) {
			swigCMemOwn = cMemoryOwn;
			swigCPtr = new HandleRef(this, cPtr);
		}

		internal static HandleRef getCPtr(Session obj) {
			// A null Session is passed to native code as a zero pointer.
			return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
		}

		~Session() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// The lock serialises Dispose with the finalizer. The owner flag is reset before the
			// delete, so the native session is freed at most once.
			lock(this) {
				if (swigCPtr.Handle != IntPtr.Zero) {
					if (swigCMemOwn) {
						swigCMemOwn = false;
						TcHmiSrvExtPINVOKE.delete_Session(swigCPtr);
					}
					swigCPtr = new HandleRef(null, IntPtr.Zero);
				}
			}
		}

        /// <summary>
        /// Creates a default session object
        /// </summary>
        public Session() : this(TcHmiSrvExtPINVOKE.new_Session__SWIG_0(), true) {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">The session object, which should be copied</param>
        public Session(Session other) : this(TcHmiSrvExtPINVOKE.new_Session__SWIG_1(Session.getCPtr(other)), true) {
			// Copy failures come back as a pending native exception. They are rethrown here so no
			// half-built wrapper escapes.
			if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
		}

        /// <summary>
		/// Represents a unique session id
		/// </summary>
		public string Id {
			set {
			  	TcHmiSrvExtPINVOKE.Session_Id_set(swigCPtr, value);
			} 
			get {
				string ret = TcHmiSrvExtPINVOKE.Session_Id_get(swigCPtr);
				return ret;
			} 
		}

        /// <summary>
		/// User of the session, like a user logged into via TwinCAT ScopeView or TwinCAT HMI
		/// </summary>
		public string User {
			set {
			  	TcHmiSrvExtPINVOKE.Session_User_set(swigCPtr, value);
			} 
			get {
				string ret = TcHmiSrvExtPINVOKE.Session_User_get(swigCPtr);
				return ret;
			} 
		}

        /// <summary>
		/// Represents the locale ID of the client, i.e. "de-DE" for German as spoken in Germany
		/// </summary>
		public string Locale {
			set {
			  	TcHmiSrvExtPINVOKE.Session_Locale_set(swigCPtr, value);
			} 
			get {
				string ret = TcHmiSrvExtPINVOKE.Session_Locale_get(swigCPtr);
				return ret;
			} 
		}

        /// <summary>
        /// Represents the ID of the socket
        /// </summary>
        public uint SocketId {
			set {
			  	TcHmiSrvExtPINVOKE.Session_SocketId_set(swigCPtr, value);
			} 
			get {
				uint ret = TcHmiSrvExtPINVOKE.Session_SocketId_get(swigCPtr);
				return ret;
			} 
		}

        /// <summary>
        /// The source of the session
        /// </summary>
        public EndpointInfo EndpointInfo {
			set {
			  	TcHmiSrvExtPINVOKE.Session_EndpointInfo_set(swigCPtr, (int)value);
			} 
			get {
				EndpointInfo ret = (EndpointInfo)TcHmiSrvExtPINVOKE.Session_EndpointInfo_get(swigCPtr);
				return ret;
			} 
		}

        public static bool operator ==(Session current, Session other)
        {
            if ((object) current == null) return (object) other == null;
            if ((object) other == null) return false;
            // All five fields must match. Each property read is a separate native call, and the &&
            // chain stops at the first difference.
            return current.SocketId == other.SocketId && current.EndpointInfo == other.EndpointInfo &&
                   string.Equals(current.Id, other.Id) && string.Equals(current.User, other.User) &&
                   string.Equals(current.Locale, other.Locale);
        }

        public static bool operator !=(Session current, Session other)
        {
            return !(current == other);
        }

    }
}
