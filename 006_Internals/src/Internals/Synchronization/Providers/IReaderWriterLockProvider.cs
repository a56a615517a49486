#region Using Directives
// Standard
#endregion

namespace Internals.Synchronization.Providers
{
	/// <summary>
	/// Defines a reader writer lock provider.
	/// </summary>
	internal interface IReaderWriterLockProvider
	{
		#region Methods

		/// <summary>
		/// Tries to enter the lock in read mode.
		/// </summary>
		/// <param name="entered">Receives a value indicating whether lock has been successfully acquired.</param>
		void EnterReadLock(out bool entered);

		/// <summary>
		/// Tries to enter the lock in write mode.
		/// </summary>
		/// <param name="entered">Receives a value indicating whether lock has been successfully acquired.</param>
		void EnterWriteLock(out bool entered);

		/// <summary>
		/// Exits the lock from read mode.
		/// </summary>
		void ExitReadLock();

		/// <summary>
		/// Exits the lock from write mode.
		/// </summary>
		void ExitWriteLock();

		#endregion
	}
}
