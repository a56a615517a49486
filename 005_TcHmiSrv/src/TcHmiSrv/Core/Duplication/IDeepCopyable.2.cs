/*
 * Covariant contract with one method returning a deep copy as T.
 */
namespace TcHmiSrv.Core.Duplication
{
    public interface IDeepCopyable<out T>
    {
        // MARK: Methods
        T DeepCopy();
    }
}
