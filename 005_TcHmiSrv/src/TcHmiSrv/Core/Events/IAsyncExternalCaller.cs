/*
 * Hidden, contravariant contract whose single call takes a T and EventArgs and returns a Task.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

// MARK: Using-Directives

namespace TcHmiSrv.Core.Events
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IAsyncExternalCaller<in T>
    {
        // MARK: Methods
        Task ExternalCallAsync(T value, EventArgs e);
    }
}
