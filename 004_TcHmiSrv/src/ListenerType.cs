namespace TcHmiSrv
{
	/// <summary>
	/// Types of listeners to register for notification.
	/// </summary>
	public enum ListenerType
	{
		/// <summary>
		/// Changes to config
		/// </summary>
		ListenerType_Config = 0,
		/// <summary>
		/// Retreival of localization values
		/// </summary>
		ListenerType_EventLocalization = 1,
		/// <summary>
		/// Changes to alarms
		/// </summary>
		ListenerType_Alarm = 2,
		/// <summary>
		/// Processing of requests
		/// </summary>
		ListenerType_Request = 3,
		/// <summary>
		/// Value changes notifications
		/// </summary>
		ListenerType_Subscription = 4,
		/// <summary>
		/// Session changes (Login/Logout/Group change)
		/// </summary>
		ListenerType_Session = 5,
		/// <summary>
		/// Engine shutdowns
		/// </summary>
		ListenerType_Shutdown = 6,
		/// <summary>
		/// Historize events
		/// </summary>
		ListenerType_Historize = 7,
		/// <summary>
		/// Authentication
		/// </summary>
		ListenerType_Auth = 8,
		/// <summary>
		/// File operation notification
		/// </summary>
		ListenerType_File = 9,
		/// <summary>
		/// Command notification
		/// </summary>
		ListenerType_Command = 10,
		/// <summary>
		/// Script notification
		/// </summary>
		ListenerType_Script = 11,
		/// <summary>
		/// Executed after a commit was performed
		/// </summary>
		ListenerType_CommitConfig = 12,
		/// <summary>
		/// Executed after an export was performed
		/// </summary>
		ListenerType_ExportConfig = 13,
		/// <summary>
		/// Changes to events
		/// </summary>
		ListenerType_Event = 14,
	}
}
