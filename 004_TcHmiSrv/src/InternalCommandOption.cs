using System;


namespace TcHmiSrv
{
	/// <summary>
	/// Internal command flags indicating the status of a command processed by the HMI Engine. Keeping track of values not defined with CommandOption.
	/// </summary>
	[
		Flags
	]
	internal enum InternalCommandOption
	{
		InternalCommandOption_None = 0,
		/// <summary>
		/// Matches the run-once change state of the mapper.
		/// </summary>
		InternalCommandOption_Changed = 1 << 0, // a direct runtime change (==MapperChangeState_RUN_ONCE)
		InternalCommandOption_NotFound = 1 << 1, // Entry was not found during mapping
		InternalCommandOption_Invalid = 1 << 2, // Entry was marked as faulty, e.g. due to invalid address
		InternalCommandOption_Skip = 1 << 3, // The runtime has already been notified and the engine does not need to react
		InternalCommandOption_Prepared = 1 << 4, // A mapping does exist, subscriptions have been (de-)restructed
		/// <summary>
		/// Bit 5 is skipped, so Mapped takes bit 6.
		/// </summary>
		InternalCommandOption_Mapped = 1 << 6, // Needs to be mapped
		InternalCommandOption_Offline = 1 << 7, // Offline handling
		InternalCommandOption_Method = 1 << 8, // Read or Write a symbols method
		InternalCommandOption_Sub = 1 << 9, // Read or Write a symbols sub symbol
		InternalCommandOption_AdminInit = 1 << 10, // Used for global entry administration
		InternalCommandOption_Config = 1 << 11, // Config command got executed
		/// <summary>
		/// Matches the unchanged change state of the mapper.
		/// </summary>
		InternalCommandOption_Unchanged = 1 << 12, // Command has not changed according to mapper and was therefore skipped. See: MapperChangeState_UNCHANGED
		InternalCommandOption_Raw = 1 << 13, // Indicates internal command structure vs external API structure
		/// <summary>
		/// The stored value is used to read the address back after the write.
		/// </summary>
		InternalCommandOption_PreserveWriteValue = 1 << 14, // Preserve the value at the specific address upon execution to perform a read-setback.
		InternalCommandOption_KeyAccess = 1 << 15, // Process by key instead of position
		InternalCommandOption_Relocated = 1 << 16, // i.e. after a move
		/// <summary>
		/// HasWriteValue and HasReadValue take the top two bits, 17 and 18; a new flag needs a bit
		/// not already used here, such as bit 19.
		/// </summary>
		InternalCommandOption_HasWriteValue = 1 << 17,
		InternalCommandOption_HasReadValue = 1 << 18,
	}
}
