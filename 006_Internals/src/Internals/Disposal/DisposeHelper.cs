#region Using Directives
// Standard
using System;
#endregion

namespace Internals.Disposal
{
	/// <summary>
	/// Provides helpers for disposing objects.
	/// </summary>
	internal static class DisposeHelper
	{
		/// <summary>
		/// Throws an exception indicating the given type has been disposed.
		/// </summary>
		/// <param name="type">The disposed instance.</param>
		/// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
		public static void ThrowObjectDisposedException(Type type)
		{
			// Always throws. Callers should not expect control to return from this method.
			if (type is null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			throw new ObjectDisposedException(type.FullName);
		}
	}
}
