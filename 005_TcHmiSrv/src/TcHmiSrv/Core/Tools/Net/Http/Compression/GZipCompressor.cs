/*
 * Supplies the "gzip" compressor as a single shared instance. It uses SharpZipLib GZip streams on
 * .NET Framework and GZipStream on other runtimes.
 */
using System;
using System.IO;
using System.IO.Compression;

using ICSharpCode.SharpZipLib.GZip;

namespace TcHmiSrv.Core.Tools.Net.Http.Compression;

internal sealed class GZipCompressor : Compressor {

	public override String Name => "gzip";

	public static Compressor Default { get; } = new GZipCompressor();

	private GZipCompressor() { }

	public override Stream CreateCompressionStream(Stream stream, CompressionMode mode, Boolean leaveOpen) {
		// SharpZipLib replacements used in .NET Framework.
		if (Internals.Runtime.FrameworkInformation.RunningNetFramework) {
			var isStreamOwner = !leaveOpen;
			switch (mode) {
				case CompressionMode.Decompress:
					return new GZipInputStream(stream) { IsStreamOwner = isStreamOwner };
				case CompressionMode.Compress:
					var outputStream = new GZipOutputStream(stream) { IsStreamOwner = isStreamOwner };
					// Level 1 is the lowest compressing level on SharpZipLib's 0 to 9 scale and
					// trades ratio for speed, as CompressionLevel.Fastest does on the built-in
					// branch.
					outputStream.SetLevel(1);
					return outputStream;
			}
			// Only reached on .NET Framework, for a mode outside the two handled cases.
			throw new ArgumentException($"Unknown compression mode: {mode}", nameof(mode));
		}
		// Use built-in classes when available.
		if (mode != CompressionMode.Compress) {
			return new GZipStream(stream, mode, leaveOpen);
		}
		return new GZipStream(stream, CompressionLevel.Fastest, leaveOpen);
	}

}
