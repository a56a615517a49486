namespace Internals.Streams.Wrappers
{
	/// <summary>
	/// Provides a wrapper for the <see cref="BlockingStream"/> class.
	/// </summary>
	/// <typeparam name="TStreamReader">The <see cref="System.IO.StreamReader"/> type.</typeparam>
	/// <typeparam name="TStreamWriter">The <see cref="System.IO.StreamWriter"/> type.</typeparam>
	internal abstract class BlockingStreamWrapper<TStreamReader, TStreamWriter> :
		GenericStreamWrapper<BlockingStream, TStreamReader, TStreamWriter>
	{
	}
}
