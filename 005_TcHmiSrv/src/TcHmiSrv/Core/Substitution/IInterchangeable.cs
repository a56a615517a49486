/*
 * Declares Interchange, which takes another T; T is contravariant.
 */
namespace TcHmiSrv.Core.Substitution
{
    internal interface IInterchangeable<in T>
    {
        #region Methods

        void Interchange(T other);

        #endregion
    }
}
