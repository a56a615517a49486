/*
 * Three event kinds: Message 0, Alarm 1, Payload 2.
 */
namespace TcHmiSrv.Core
{
    public enum EventType
    {
        // MARK: Values
        Message = 0,

        Alarm = 1,

        Payload = 2
    }
}
