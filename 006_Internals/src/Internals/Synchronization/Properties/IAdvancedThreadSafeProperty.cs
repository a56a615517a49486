namespace Internals.Synchronization.Properties
{
	/// <summary>
	/// Defines an advanced thread-safe property.
	/// </summary>
	/// <typeparam name="TValue">The value type.</typeparam>
	/// <typeparam name="TLock">The lock type.</typeparam>
	internal interface IAdvancedThreadSafeProperty<out TValue, out TLock> : IThreadSafeProperty<TValue>
	{
		#region Properties

		/// <summary>
		/// Gets the locking instance.
		/// </summary>
		TLock ValueLock { get; }

		#endregion
	}
}
