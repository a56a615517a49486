namespace Internals.Streams
{
	/// <summary>
	/// Defines a container to store instances of <see cref="TextReader"/> and <see cref="TextWriter"/>.
	/// </summary>
	/// <typeparam name="TStreamReader">The <see cref="TextReader"/> type.</typeparam>
	/// <typeparam name="TStreamWriter">The <see cref="TextWriter"/> type.</typeparam>
	internal interface IStreamReaderWriter<out TStreamReader, out TStreamWriter>
	{
		#region Properties

		/// <summary>
		/// Gets the <see cref="TextReader"/> object.
		/// </summary>
		TStreamReader StreamReader { get; }

		/// <summary>
		/// Gets the <see cref="TextWriter"/> object.
		/// </summary>
		TStreamWriter StreamWriter { get; }

		#endregion
	}
}
