namespace TcHmiSrv
{
	/// <summary>
	/// Change states of an entry over two mapping iterations of the mapping database.
	/// </summary>
	internal enum MapperChangeState
	{
		///
		/// <summary>
		/// Command is invalid
		/// </summary>
		///
		CHANGESTATE_INVALID = 0,

		///
		/// <summary>
		/// Command changed
		/// </summary>
		///
		CHANGESTATE_CHANGED = 1,

		///
		/// <summary>
		/// Command did not change
		/// </summary>
		///
		CHANGESTATE_UNCHANGED = 2,

		///
		/// <summary>
		/// Force re-evaluation of the commands
		/// </summary>
		///
		CHANGESTATE_FORCE = 4,

		///
		/// <summary>
		/// Internal only. Runtime is handling this command. Selective value changes are required and not the complete command!
		/// </summary>
		///
		CHANGESTATE_RUN_ONCE	= 8,
	}
}
