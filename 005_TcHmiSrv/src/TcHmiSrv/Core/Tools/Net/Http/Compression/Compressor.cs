/*
 * Base for named HTTP compressors. Each subclass supplies a Name and a stream factory, and this
 * class builds stream-to-stream and byte-array compression on that factory. Byte-array calls wrap
 * the input in a MemoryStream, run the stream methods with leaveOpen true, and return the output
 * buffer. A static collection holds the gzip and deflate instances, keyed by name without regard
 * to case.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;

namespace TcHmiSrv.Core.Tools.Net.Http.Compression;

public abstract class Compressor : ICompressor, IEquatable<ICompressor> {
	public abstract String Name {
		get;
	}

	public abstract Stream CreateCompressionStream(Stream stream, CompressionMode mode, Boolean leaveOpen);

	public static Compressor GZip => GZipCompressor.Default;

	public static Compressor Deflate => DeflateCompressor.Default;

	/// <summary>
	/// Because keys compare with OrdinalIgnoreCase, adding two compressors whose names differ only
	/// in case throws, and a lookup of "GZIP" finds the gzip instance.
	/// </summary>
	public static KeyedCollection<String, ICompressor> Compressors { get; } = new CompressorCollection(GZip, Deflate);

	private sealed class CompressorCollection : KeyedCollection<String, ICompressor> {

		public CompressorCollection(params ICompressor[] compressors) : base(StringComparer.OrdinalIgnoreCase) {
			compressors.ThrowIfNull(nameof(compressors));
			foreach (var compressor in compressors) {
				Add(compressor);
			}
		}

		protected override String GetKeyForItem(ICompressor item) {
			item.ThrowIfNull(nameof(item));
			return item.Name;
		}

	}

	public Boolean Equals(ICompressor other) {
		// Unlike collection lookups, this comparison is case-sensitive, so "GZip" and "gzip" are
		// not equal.
		return other is not null && String.Equals(Name, other.Name, StringComparison.Ordinal);
	}

	private Byte[] Compress(Byte[] buffer, Int32 index, Int32 count, Boolean decompress) {
		using var inputStream = new MemoryStream(buffer, index, count);
		using var outputStream = new MemoryStream();
		if (decompress)
			Decompress(inputStream, outputStream, true);
		else
			Compress(inputStream, outputStream, true);
		return outputStream.ToArray();
	}

	public void Compress(Stream inputStream, Stream outputStream, Boolean leaveOpen) {
		inputStream.ThrowIfNull(nameof(inputStream));
		outputStream.ThrowIfNull(nameof(outputStream));
		// The compression stream is disposed when the method returns, which flushes its final
		// block into outputStream. With leaveOpen false, that disposal also closes outputStream.
		using var compressionStream = CreateCompressionStream(outputStream, CompressionMode.Compress, leaveOpen)
			?? throw new InvalidOperationException("Compression stream cannot be null.");
		inputStream.CopyTo(compressionStream);
	}

	public void Compress(Stream inputStream, Stream outputStream) {
		Compress(inputStream, outputStream, false);
	}

	public void Decompress(Stream inputStream, Stream outputStream, Boolean leaveOpen) {
		inputStream.ThrowIfNull(nameof(inputStream));
		outputStream.ThrowIfNull(nameof(outputStream));
		// Here the wrapped stream is inputStream, so leaveOpen false closes the input rather than
		// the output.
		using var decompressionStream = CreateCompressionStream(inputStream, CompressionMode.Decompress, leaveOpen)
			?? throw new InvalidOperationException("Decompression stream cannot be null.");
		decompressionStream.CopyTo(outputStream);
	}

	public void Decompress(Stream inputStream, Stream outputStream) {
		Decompress(inputStream, outputStream, false);
	}

	public Byte[] Compress(Byte[] buffer, Int32 index, Int32 count) {
		return Compress(buffer, index, count, false);
	}

	/// <summary>
	/// The span is copied to a new array first, and an empty span yields the compressed form of
	/// zero bytes.
	/// </summary>
	public Byte[] Compress(ReadOnlySpan<Byte> buffer) {
		return Compress(buffer.ToArray(), 0, buffer.Length);
	}

	public Byte[] Decompress(Byte[] buffer, Int32 index, Int32 count) {
		return Compress(buffer, index, count, true);
	}

	public Byte[] Decompress(ReadOnlySpan<Byte> buffer) {
		return Decompress(buffer.ToArray(), 0, buffer.Length);
	}

}
