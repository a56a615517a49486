using System;


namespace TcHmiSrv
{
	/// <summary>
	/// Types a config listener can subscribe to.
	/// </summary>
	[
		Flags
	]
	public enum ConfigChangeType
	{
		ConfigChangeType_BeforeChange = 1 << 0,
		ConfigChangeType_BeforeDelete = 1 << 1,
		ConfigChangeType_BeforeRename = 1 << 2,
		/// <summary>
		/// Bit 3 is skipped, so the Before flags use bits 0 to 2 and the On flags bits 4 to 6.
		/// </summary>
		ConfigChangeType_OnChange = 1 << 4,
		ConfigChangeType_OnDelete = 1 << 5,
		ConfigChangeType_OnRename = 1 << 6,
		// Flag combinations
		ConfigChangeType_AllBefore = 0x0F,
		ConfigChangeType_AllOn     = 0xF0,
		// all
		ConfigChangeType_All       = ConfigChangeType_AllBefore | ConfigChangeType_AllOn,
	}
}
