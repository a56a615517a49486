/*
 * Alarm states where ClearedAndConfirmed is 1 | 2 = 3 and Invalid is 4.
 */
namespace TcHmiSrv.Core
{
    public enum AlarmState
    {
        // MARK: Values
        Raised = 0,

        Confirmed = 1,

        Cleared = 2,

        ClearedAndConfirmed = Confirmed | Cleared,

        Invalid = 0b100
    }
}
