/*
 * Two parse options, None at 0 and NumericString at 1.
 */
namespace TcHmiSrv.Core.Tools.Json.Newtonsoft
{
    public enum Int64ParseHandling
    {
        // MARK: Values
        None,
        NumericString
    }
}
