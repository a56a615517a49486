/*
 * Alarm states where Confirmed and Cleared are bits, so ClearedAndConfirmed is 1 | 2 = 3.
 */
using TcHmiSrv;

namespace TcHmiSrv
{
    public enum AlarmState
    {
        AlarmState_Raised = 0x00000000,
        AlarmState_Confirmed = 0x00000001,
        AlarmState_Cleared = 0x00000002,
        AlarmState_ClearedAndConfirmed = 0x00000003,
        AlarmState_Invalid = 0x00000004,
    }
}
