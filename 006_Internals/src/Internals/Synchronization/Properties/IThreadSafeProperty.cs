#region Using Directives
// Internals
using Internals.Standard.Extensions;
#endregion

namespace Internals.Synchronization.Properties
{
	/// <summary>
	/// Defines a thread-safe property.
	/// </summary>
	/// <typeparam name="TValue">The value type.</typeparam>
	internal interface IThreadSafeProperty<out TValue>
	{
		#region Properties

		/// <summary>
		/// Gets a boolean value indicating whether the <see cref="SafeValue"/> property is the only way to retrieve a thread-safe value.
		/// </summary>
		bool OnlySafeValue { get; }

		/// <summary>
		/// Returns the current value synchronized by a lock instance.
		/// </summary>
		TValue SafeValue { get; }

		/// <summary>
		/// Returns the value that might be outdated.
		/// </summary>
		TValue UnsafeValue { get; }

		#endregion
	}
}
