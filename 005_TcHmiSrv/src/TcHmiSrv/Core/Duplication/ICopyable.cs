/*
 * Joins the deep and shallow copy contracts into one interface.
 */
namespace TcHmiSrv.Core.Duplication
{
    public interface ICopyable<T> : IDeepCopyable<T>, IShallowCopyable<T>
    {
    }
}
