/*
 * Two duration formats, IsoDurationFormat at 0 and MicrosoftDurationFormat at 1.
 */
namespace TcHmiSrv.Core.Tools.Json.Newtonsoft
{
    public enum DurationFormatHandling
    {
        // MARK: Values
        IsoDurationFormat,
        MicrosoftDurationFormat
    }
}
