#region Using Directives
// Standard
using System;
using System.IO;
using System.Diagnostics;
#endregion

namespace Internals.Streams.Wrappers
{
	/// <summary>
	/// Provides abstract element for <see cref="IStreamWrapper{TReader, TWriter}"/> implementations.
	/// </summary>
	/// <typeparam name="TStreamReader">The <see cref="TextReader"/> type.</typeparam>
	/// <typeparam name="TStreamWriter">The <see cref="TextWriter"/> type.</typeparam>
	internal abstract class StreamWrapper<TStreamReader, TStreamWriter> : IStreamWrapper<TStreamReader, TStreamWriter>
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Stream _stream;

		#endregion

		#region Methods

		/// <summary>
		/// Creates a <see cref="TextReader"/> object.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to use.</param>
		/// <returns>The <see cref="TextReader"/> object.</returns>
		protected abstract TStreamReader CreateReader(Stream stream);

		/// <summary>
		/// Creates a <see cref="TextWriter"/> object.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to use.</param>
		/// <returns>The <see cref="TextWriter"/> object.</returns>
		protected abstract TStreamWriter CreateWriter(Stream stream);

		/// <summary>
		/// Both the reader and the writer are built over the same stream instance held by this
		/// wrapper. Whatever the writer flushes is therefore what the reader receives.
		/// </summary>
		TStreamReader IStreamWrapper<TStreamReader, TStreamWriter>.CreateReader() => CreateReader(_stream);

		TStreamWriter IStreamWrapper<TStreamReader, TStreamWriter>.CreateWriter() => CreateWriter(_stream);

		#endregion

		#region Construction

		/// <summary>
		/// Initializes the underlying stream.
		/// </summary>
		/// <param name="stream">The underlying <see cref="Stream"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
		protected StreamWrapper(Stream stream)
		{
			// The stream is fixed at construction and is neither replaced nor disposed here. Its
			// lifetime follows the reader and writer created from it.
			_stream = stream ?? throw new ArgumentNullException(nameof(stream));
		}

		#endregion
	}
}
