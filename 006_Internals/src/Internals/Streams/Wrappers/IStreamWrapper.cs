#region Using Directives
// Standard
using System.IO;
#endregion

namespace Internals.Streams.Wrappers
{
	/// <summary>
	/// Defines a stream wrapper that contains a <see cref="Stream"/> object and creates <see cref="TextReader"/> and <see cref="TextWriter"/> objects from it.
	/// </summary>
	/// <typeparam name="TStreamReader">The <see cref="TextReader"/> type.</typeparam>
	/// <typeparam name="TStreamWriter">The <see cref="TextWriter"/> type.</typeparam>
	internal interface IStreamWrapper<out TStreamReader, out TStreamWriter>
	{
		#region Methods

		/// <summary>
		/// Creates a <see cref="TextReader"/> object.
		/// </summary>
		/// <returns>The <see cref="TextReader"/> object.</returns>
		TStreamReader CreateReader();

		/// <summary>
		/// Creates a <see cref="TextWriter"/> object.
		/// </summary>
		/// <returns>The <see cref="TextWriter"/> object.</returns>
		TStreamWriter CreateWriter();

		#endregion
	}
}
