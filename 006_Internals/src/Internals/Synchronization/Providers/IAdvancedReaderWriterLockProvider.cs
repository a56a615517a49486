#region Using Directives
// Standard
using System.Threading;
#endregion

namespace Internals.Synchronization.Providers
{
	/// <summary>
	/// Defines an advanced reader writer lock provider.
	/// </summary>
	/// <typeparam name="TLock">The lock type.</typeparam>
	internal interface IAdvancedReaderWriterLockProvider<out TLock> : IReaderWriterLockProvider
	{
		#region Properties

		/// <summary>
		/// Gets the lock instance.
		/// </summary>
		TLock Lock { get; }

		#endregion
	}
}
