/*
 * Covariant contract with one method returning a shallow copy as T.
 */
namespace TcHmiSrv.Core.Duplication
{
    public interface IShallowCopyable<out T>
    {
        // MARK: Methods
        T ShallowCopy();
    }
}
