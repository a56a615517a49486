#region Using Directives
// Standard
using System.IO;
#endregion

namespace Internals.Streams.Wrappers
{
	/// <summary>
	/// Provides abstract element for generic <see cref="StreamWrapper{TStreamReader, TStreamWriter}"/> implementations.
	/// </summary>
	/// <typeparam name="TStream">The <see cref="Stream"/> type.</typeparam>
	/// <typeparam name="TStreamReader">The <see cref="StreamReader"/> type.</typeparam>
	/// <typeparam name="TStreamWriter">The <see cref="StreamWriter"/> type.</typeparam>
	internal abstract class GenericStreamWrapper<TStream, TStreamReader, TStreamWriter> :
		StreamWrapper<TStreamReader, TStreamWriter>
		where TStream : Stream, new()
	{
		#region Construction

		/// <summary>
		/// Creates a new instance of the <see cref="GenericStreamWrapper{TStream, TStreamReader, TStreamWriter}"/> class.
		/// </summary>
		protected GenericStreamWrapper() : base(CreateStream())
		{
		}

		private static Stream CreateStream() => new TStream();

		#endregion
	}
}
