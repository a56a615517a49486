/*
 * Writes an uploaded request body to a file. When a path is given, the constructor creates or
 * truncates the target file, creating its directory if asked. It also wraps the file in a
 * decompressing stream when the request names a Content-Encoding. Write forwards each received
 * piece through that stream, and Dispose closes it, which also closes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace TcHmiSrv.Core.Tools.Net.Http.Handlers
{
    public sealed class FileUploadHttpRequestMessageHandler : ChunkedHttpRequestMessageHandler, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FileStream _fileStream;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Stream _stream;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        public FileUploadHttpRequestMessageHandler(Context context, HttpRequestMessage httpRequest, string path, bool createDirectory) : base(context, httpRequest)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Recorded before File.Create, which would make the file exist; the upload manager
                // answers a PUT with OK instead of Created when this is true.
                FileExisted = File.Exists(path);

                if (createDirectory)
                {
                    CreateDirectory(Path.GetDirectoryName(path));
                }

                _fileStream = File.Create(path);

                try
                {
                    // leaveOpen false hands the file to the decompressing wrapper, and without a
                    // Content-Encoding the file stream itself is returned. If wrapping fails, for
                    // example for an encoding name with no compressor in the collection, the file
                    // is closed before the exception is rethrown.
                    _stream = this.ApplyDecompression(_fileStream, false);
                }
                catch
                {
                    _fileStream.Dispose();
                    throw;
                }
            }
        }

        public FileUploadHttpRequestMessageHandler(Context context, HttpRequestMessage httpRequest, string path) : this(context, httpRequest, path, true)
        {
            // Do nothing.
        }

        public bool FileExisted { get; }

        public string FilePath => _fileStream?.Name;

        private static void CreateDirectory(string path)
        {
            var directoryInfo = Directory.CreateDirectory(path);

            if (!directoryInfo.Exists)
            {
                throw new IOException($"Creating directory failed: {path}");
            }
        }

        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        private void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        // Closes the file in both cases, since a wrapper was created with
                        // leaveOpen false; the null-conditional covers an empty path, where no
                        // stream exists.
                        _stream?.Dispose();
                    }

                    _isDisposed = true;
                }
            }
        }

        public void Dispose() => Dispose(true);
    }
}
