/*
 * Ordered levels from Diagnostics at -1 up to Critical at 4.
 */
namespace TcHmiSrv.Core
{
    public enum Severity
    {
        // MARK: Values
        Diagnostics = -1,

        Verbose = 0,

        Info = 1,

        Warning = 2,

        Error = 3,

        Critical = 4
    }
}
