/*
 * Alarm confirmation states, numbered 0 to 4, from not supported through waiting and confirmed to
 * reset.
 */
using TcHmiSrv;

namespace TcHmiSrv
{
    public enum AlarmConfirmationState
    {
        AlarmConfirmationState_NotSupported = 0,
        AlarmConfirmationState_NotRequired = 1,
        AlarmConfirmationState_Wait = 2,
        AlarmConfirmationState_Confirmed = 3,
        AlarmConfirmationState_Reset = 4,
    }
}
