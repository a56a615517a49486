/*
 * Hidden, contravariant contract with one Exchange method taking another T.
 */
using System.ComponentModel;

namespace TcHmiSrv.Core.Substitution
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IExchangeable<in T>
    {
        // MARK: Methods
        void Exchange(T other);
    }
}
