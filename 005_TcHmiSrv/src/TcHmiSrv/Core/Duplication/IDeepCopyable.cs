/*
 * Declares a single method returning a deep copy of T.
 */
namespace TcHmiSrv.Core.Duplication
{
    public interface IDeepCopyable<T>
    {
        T DeepCopy();
    }
}
