/*
 * Hidden, contravariant contract whose single call takes a T and EventArgs synchronously.
 */
using System;
using System.ComponentModel;

namespace TcHmiSrv.Core.Events
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IExternalCaller<in T>
    {
        // MARK: Methods
        void ExternalCall(T value, EventArgs e);
    }
}
