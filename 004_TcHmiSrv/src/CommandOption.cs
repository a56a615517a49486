/*
 * Bit flags for commands; each option except None has its own bit, so options combine with bitwise
 * OR and are tested with AND.
 */
using System;


namespace TcHmiSrv
{
	/// <summary>
	/// Default command options instructing the router what to do with the commands.
	/// </summary>
	[
		Flags
	]
	public enum CommandOption
	{
		/// <summary>
		/// Zero is the empty combination, and HasFlag with it is always true.
		/// </summary>
		CommandOption_None = 0,
		CommandOption_SendWriteValue = 1 << 0,
		CommandOption_SendErrorMessage = 1 << 1,
		CommandOption_Poll = 1 << 2,
		CommandOption_Offline = 1 << 3,
		CommandOption_Config = 1 << 4,
		CommandOption_UniqueHash = 1 << 5,
		CommandOption_Add = 1 << 6,
		CommandOption_Replace = 1 << 7,
		CommandOption_ForceSingleWrite = 1 << 8,
		CommandOption_Check = 1 << 9,
		CommandOption_ValidateRead = 1 << 10,
		CommandOption_Delete = 1 << 11,
		CommandOption_PagingHandled = 1 << 12,
		CommandOption_Transaction = 1 << 13,

		// Extension options
		CommandOption_Extension1 = 1 << 16,
		CommandOption_Extension2 = 1 << 17,
		CommandOption_Extension3 = 1 << 18,
		CommandOption_Extension4 = 1 << 19,

		/// <summary>
		/// Import uses bit 20, right after the extension bits 16 to 19.
		/// </summary>
		CommandOption_Import = 1 << 20,
	}
}
