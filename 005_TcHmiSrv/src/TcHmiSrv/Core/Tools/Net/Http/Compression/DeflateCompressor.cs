/*
 * Supplies the "deflate" compressor as a single shared instance. On .NET Framework it builds
 * SharpZipLib inflater and deflater streams, mapping leaveOpen to IsStreamOwner. On other runtimes
 * it uses ZLibStream and compresses at the fastest level.
 */
using System;
using System.IO;
using System.IO.Compression;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace TcHmiSrv.Core.Tools.Net.Http.Compression;

internal sealed class DeflateCompressor : Compressor {

	public override String Name => "deflate";

	public static Compressor Default { get; } = new DeflateCompressor();

	private DeflateCompressor() { }

	public override Stream CreateCompressionStream(Stream stream, CompressionMode mode, Boolean leaveOpen) {
		// SharpZipLib replacements used in .NET Framework.
		if (Internals.Runtime.FrameworkInformation.RunningNetFramework) {
			// IsStreamOwner is the inverse of leaveOpen: when true, disposing the wrapper also
			// disposes stream.
			var isStreamOwner = !leaveOpen;
			switch (mode) {
				case CompressionMode.Decompress:
					return new InflaterInputStream(stream) { IsStreamOwner = isStreamOwner };
				case CompressionMode.Compress:
					return new DeflaterOutputStream(stream) { IsStreamOwner = isStreamOwner };
			}
			// Only reached on .NET Framework, for a mode that is neither Decompress nor Compress.
			throw new ArgumentException($"Unknown compression mode: {mode}", nameof(mode));
		}
		// Use built-in classes when available.
		if (mode != CompressionMode.Compress) {
			return new ZLibStream(stream, mode, leaveOpen);
		}
		return new ZLibStream(stream, CompressionLevel.Fastest, leaveOpen);
	}

}
