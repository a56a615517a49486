namespace TcHmiSrv
{
	/// <summary>
	/// Different types of an event.
	/// </summary>
	public enum EventType
	{
		/// <summary>
		/// A message value is used to transport an event of non stateful nature.
		/// </summary>
		EventType_Message = 0,
		/// <summary>
		/// An alarm contains state information that can be used by a runtime or other software.
		/// </summary>
		EventType_Alarm = 1,
		/// <summary>
		/// Payload value intended to be used as message payload containing typeless information. This value must not be sent using the 'send' function.
		/// </summary>
		EventType_Payload = 2,
	};
}
