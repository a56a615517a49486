/*
 * Two parse options, None at 0 and TimeSpan at 1.
 */
namespace TcHmiSrv.Core.Tools.Json.Newtonsoft
{
    public enum DurationParseHandling
    {
        // MARK: Values
        None,
        TimeSpan
    }
}
