/*
 * Three alarm change kinds: Raise 0, Change 1, Dispose 2.
 */
namespace TcHmiSrv.Core
{
    public enum AlarmChangeType
    {
        // MARK: Values
        Raise = 0,

        Change = 1,

        Dispose = 2
    }
}
