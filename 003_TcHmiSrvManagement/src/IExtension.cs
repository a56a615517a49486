/*
 * Declares the one Init contract: host and context in, ErrorValue out.
 */
using TcHmiSrv.Core;

namespace TcHmiSrv.Management
{
	public interface IExtension
	{
		ErrorValue Init(
			ITcHmiSrvExtHost host,
			Context context);
	}
}
