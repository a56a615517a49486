/*
 * Two lifetimes: Persistent at 0, Temporary at 1.
 */
namespace TcHmiSrv.Core
{
    public enum EventLifetime
    {
        // MARK: Values
        Persistent = 0,

        Temporary = 1,
    }
}
