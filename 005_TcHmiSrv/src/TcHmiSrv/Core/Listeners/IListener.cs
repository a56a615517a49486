/*
 * Minimal listener contract exposing only its ListenerType.
 */
namespace TcHmiSrv.Core.Listeners
{
    public interface IListener
    {
        // MARK: Properties
        ListenerType Type { get; }
    }
}
