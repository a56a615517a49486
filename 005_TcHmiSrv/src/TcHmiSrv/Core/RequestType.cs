/*
 * Three request kinds numbered 0 to 2.
 */
namespace TcHmiSrv.Core
{
    public enum RequestType
    {
        // MARK: Values
        Subscription = 0,

        ReadWrite = 1,

        Event = 2,
    }
}
