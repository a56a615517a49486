#region Using Directives
// Standard
using System;
#endregion

namespace Internals.Standard.Extensions
{
	/// <summary>
	/// Provides a set of methods for array based object.
	/// </summary>
	internal static class ArrayExtensions
	{
		/// <summary>
		/// Gets a slice from the array, in the given range.
		/// </summary>
		/// <typeparam name="T">The array type.</typeparam>
		/// <param name="array">The array instance.</param>
		/// <param name="index">The start index.</param>
		/// <param name="length">The length.</param>
		/// <returns>The sliced array.</returns>
		public static T[] Slice<T>(this T[] array, int index, int length)
		{
			// index and length are not checked. Array.Copy throws when they fall outside the
			// array.
			var slice = new T[length];
			Array.Copy(array, index, slice, 0, length);

			return slice;
		}

		/// <summary>
		/// Gets a slice from the array, starting from the given position.
		/// </summary>
		/// <typeparam name="T">The array type.</typeparam>
		/// <param name="array">The array instance.</param>
		/// <param name="index">The start index.</param>
		/// <returns>The sliced array.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
		public static T[] Slice<T>(this T[] array, int index)
		{
			if (array is null)
			{
				throw new ArgumentNullException(nameof(array));
			}

			// Example: a 5-element array with index 2 gives a 3-element slice. An index equal to
			// the length gives an empty array.
			return Slice(array, index, array.Length - index);
		}
	}
}
