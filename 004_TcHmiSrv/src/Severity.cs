/*
 * Orders severity levels by value: Diagnostics is -1, then Verbose 0 up to Critical 4.
 */
namespace TcHmiSrv
{
	public enum Severity
	{
		Severity_Diagnostics = -1,
		Severity_Verbose,
		Severity_Info,
		Severity_Warning,
		Severity_Error,
		Severity_Critical
	}
}
