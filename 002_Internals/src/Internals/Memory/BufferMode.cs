namespace Internals.Memory
{
	/// <summary>
	/// Modes to be used by a specific buffer implementation.
	/// </summary>
	internal enum BufferMode
	{
		/// <summary>
		/// No mode applied. Usually causes a default behavior but depends on the requesting class.
		/// </summary>
		None = 0,
		/// <summary>
		/// A buffer whose earliest appended elements are overwritten by newly appended ones when it is full.
		/// That is, it keeps the information of at most its size.
		/// </summary>
		RingBuffer
	}
}
