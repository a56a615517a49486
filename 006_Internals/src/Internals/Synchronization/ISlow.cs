namespace Internals.Synchronization
{
	/// <summary>
	/// Defines an element that periodically flushes its managed state.
	/// </summary>
	/// <typeparam name="T">The managed state type.</typeparam>
	internal interface ISlow<out T>
	{
		#region Properties

		/// <summary>
		/// Gets the current state value.
		/// </summary>
		T Value { get; }

		#endregion
	}
}
