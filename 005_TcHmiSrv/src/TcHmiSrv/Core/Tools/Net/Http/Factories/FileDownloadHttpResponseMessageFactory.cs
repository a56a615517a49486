/*
 * Extends the chunked response factory for file downloads by taking the headers the base chooses
 * for the first response and adding a Content-Disposition attachment header with the file name
 * and, when given, a Content-Type. Constructors that take a FileStream derive the file name from
 * that stream's path.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using TcHmiSrv.Core.Tools.Net.Http.Compression;
using Internals.Standard.Extensions;

namespace TcHmiSrv.Core.Tools.Net.Http.Factories
{
    public class FileDownloadHttpResponseMessageFactory : ChunkedHttpResponseMessageFactory
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string HttpHeaderKeyContentDisposition = "Content-Disposition";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string HttpHeaderKeyContentType = "Content-Type";

        /// <summary>
        /// The base constructor runs first, so a null or unreadable stream is rejected before the
        /// file name is checked.
        /// </summary>
        public FileDownloadHttpResponseMessageFactory(Stream inputStream, ICompressor compressor, string fileName, string contentType) : base(inputStream, compressor)
        {
            fileName.ThrowIfNullOrEmpty(nameof(fileName));
            FileName = fileName;
            ContentType = contentType;
        }

        public FileDownloadHttpResponseMessageFactory(Stream inputStream, ICompressor compressor, string fileName) : this(inputStream, compressor, fileName, null)
        {
            // Do nothing.
        }

        public FileDownloadHttpResponseMessageFactory(Stream inputStream, string fileName, string contentType) : this(inputStream, (ICompressor)null, fileName, contentType)
        {
            // Do nothing.
        }

        public FileDownloadHttpResponseMessageFactory(Stream inputStream, string fileName) : this(inputStream, (ICompressor)null, fileName, null)
        {
            // Do nothing.
        }

        /// <summary>
        /// The null-conditional turns a null stream into a null file name instead of a
        /// NullReferenceException, so the base constructor's null check on the stream reports the
        /// error.
        /// </summary>
        public FileDownloadHttpResponseMessageFactory(FileStream inputFileStream, ICompressor compressor) : this(inputFileStream, compressor, Path.GetFileName(inputFileStream?.Name))
        {
            // Do nothing.
        }

        public FileDownloadHttpResponseMessageFactory(FileStream inputFileStream, string contentType) : this(inputFileStream, (ICompressor)null, Path.GetFileName(inputFileStream?.Name), contentType)
        {
            // Do nothing.
        }

        public FileDownloadHttpResponseMessageFactory(FileStream inputFileStream) : this(inputFileStream, (ICompressor)null, Path.GetFileName(inputFileStream?.Name), null)
        {
            // Do nothing.
        }

        public string FileName { get; }

        public string ContentType { get; }

        /// <summary>
        /// Called from the first-response branch of Read, after the base has chosen Content-Length
        /// or chunked framing. For FileName report.csv the added value is attachment;
        /// filename="report.csv".
        /// </summary>
        protected override HttpResponseHeaders CreateResponseHeaders(int count, int length)
        {
            var headers = base.CreateResponseHeaders(count, length) ?? throw new InvalidOperationException("HTTP response headers cannot be null.");

            headers.Add(HttpHeaderKeyContentDisposition, string.Format(CultureInfo.InvariantCulture, "attachment; filename=\"{0}\"", FileName));

            if (!string.IsNullOrEmpty(ContentType))
            {
                headers.Add(HttpHeaderKeyContentType, ContentType);
            }

            return headers;
        }
    }
}
