/*
 * Callback contract that takes a value plus EventArgs and returns a TResult; the attribute hides
 * it from editor completion lists.
 */
namespace TcHmiSrv.Core.Events
{
    using System;
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IExternalCaller<in T, out TResult>
    {
        #region Methods

        TResult ExternalCall(T value, EventArgs e);

        #endregion
    }
}
