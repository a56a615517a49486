/*
 * Lists the three kinds of request an endpoint can make. Each member has an explicit value from 0
 * to 2, so the numbers stay the same even if members are reordered.
 */
namespace TcHmiSrv
{
	//==================================================================================================================
	//
	//   Name           : RequestType
	//
	//-------------------------------------------------------------------------------------------------------------------
	//   Description    : Types of requests from an endpoint
	//==================================================================================================================
	public enum RequestType
	{
		RequestType_Subscription = 0,
		RequestType_ReadWrite = 1,
		RequestType_Event = 2,
	};
}
