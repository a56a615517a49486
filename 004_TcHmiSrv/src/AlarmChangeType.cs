/*
 * Kinds of alarm change: raised, changed or disposed, numbered 0 to 2.
 */
using TcHmiSrv;

namespace TcHmiSrv
{
    public enum AlarmChangeType
    {
        AlarmChangeType_Raise = 0,
        AlarmChangeType_Change = 1,
        AlarmChangeType_Dispose = 2,
    }
}
