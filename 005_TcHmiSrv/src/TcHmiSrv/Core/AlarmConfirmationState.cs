/*
 * Five confirmation states numbered 0 to 4, NotSupported first.
 */
namespace TcHmiSrv.Core
{
    public enum AlarmConfirmationState
    {
        // MARK: Values
        NotSupported = 0,

        NotRequired = 1,

        Wait = 2,

        Confirmed = 3,

        Reset = 4
    }
}
