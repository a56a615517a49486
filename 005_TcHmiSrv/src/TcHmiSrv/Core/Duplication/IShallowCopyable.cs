/*
 * Declares a single method returning a shallow copy of T.
 */
namespace TcHmiSrv.Core.Duplication
{
    public interface IShallowCopyable<T>
    {
        T ShallowCopy();
    }
}
