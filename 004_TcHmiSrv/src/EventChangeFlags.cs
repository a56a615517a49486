using System;

namespace TcHmiSrv
{
	//**********************************************************************************************************************
	/// <summary>
	/// Flags to register for different event change notifications.
	/// </summary>
	[
		Obsolete( "Type 'TcHmiSrv.EventChangeFlags' is obsolete.", true )
	]
	public enum EventChangeFlags
	{
		/// <summary>
		/// Any affected event instance, including alarms. (default)
		/// </summary>
		EventChangeFlags_Any = 0,
		/// <summary>
		/// Only events originating from the calling endpoint. (default)
		/// </summary>
		EventChangeFlags_Own = 1 << 0,
		/// <summary>
		/// Only alarm events.
		/// </summary>
		EventChangeFlags_Alarm = 1 << 1,
	}
}
