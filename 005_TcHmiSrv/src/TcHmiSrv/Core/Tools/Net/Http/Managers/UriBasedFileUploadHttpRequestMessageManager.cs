using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using TcHmiSrv.Core.Tools.Net.Http.Handlers;
using Internals.Standard.Extensions;

namespace TcHmiSrv.Core.Tools.Net.Http.Managers
{
    /// <summary>
    /// Represents a specialized file upload HTTP request message manager that has a base directory and associates each URI with the path underneath the base directory
    /// to which all the received data is written.
    /// </summary>
    public class UriBasedFileUploadHttpRequestMessageManager : FileUploadHttpRequestMessageManager
    {
        /// <summary>
        /// Contains the directory path separator as a <see cref="char"/> instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const char DirectorySeparatorChar = '\\';

        /// <summary>
        /// Contains the URI path segment separator as a <see cref="char"/> instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const char UriSegmentSeparatorChar = '/';

        /// <summary>
        /// Contains the base URI string associated with a base directory.
        /// </summary>
        public const string BaseUriString = "/Config/ExtensionData";

        /// <summary>
        /// Contains the concatenation of the base directory and directory path separator.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _baseDirectoryWithTrailingDirectorySeparator;

        /// <summary>
        /// Initializes a new instance of the <see cref="UriBasedFileUploadHttpRequestMessageManager"/> class with a specific base directory.
        /// </summary>
        /// <param name="baseDirectory">The base directory to be associated with the base URI string (<see cref="BaseUriString"/>).</param>
        public UriBasedFileUploadHttpRequestMessageManager(string baseDirectory)
        {
            baseDirectory.ThrowIfNullOrEmpty(nameof(baseDirectory));

            // Trailing separators are trimmed after normalising (a root such as "C:\" is kept), so
            // "C:\Data\" and "C:\Data" give the same base directory and the prefix built below
            // never ends in a doubled separator.
            var fullBaseDirectory = Path.GetFullPath(baseDirectory);
            BaseDirectory = fullBaseDirectory.Length > Path.GetPathRoot(fullBaseDirectory).Length ? fullBaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : fullBaseDirectory;
            // The trailing separator keeps a sibling folder such as "C:\DataX" from passing the
            // prefix check in CreatePath, and it lets CreateLocation strip the base without
            // leaving a leading separator.
            _baseDirectoryWithTrailingDirectorySeparator = BaseDirectory.EndsWith(Path.DirectorySeparatorChar) ? BaseDirectory : $"{BaseDirectory}{Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// Gets the base directory associated with the base URI string (<see cref="BaseUriString"/>).
        /// </summary>
        public string BaseDirectory { get; }

        /// <summary>
        /// Creates a response message headers for the request message associated with the specified handler.
        /// </summary>
        /// <param name="handler">The file upload HTTP request message handler that handles the received data.</param>
        /// <returns>A response message headers for the request message associated with the specified handler.</returns>
        protected virtual HttpResponseHeaders CreateResponseHeaders(FileUploadHttpRequestMessageHandler handler) => new HttpResponseHeaders
        {
            { "Content-Length", "0" }
        };

        /// <summary>
        /// Creates a HTTP response message location based on the resource URI of the request message associated with the specified handler.
        /// </summary>
        /// <param name="handler">The file upload HTTP request message handler that handles the received data.</param>
        /// <returns>A HTTP response message location based on the resource URI of the request message associated with the specified handler.</returns>
        protected virtual string CreateLocation(FileUploadHttpRequestMessageHandler handler)
        {
            handler.ThrowIfNull(nameof(handler));

            var context = handler.Context ?? throw new ArgumentException("Context cannot be null.", nameof(handler));
            var domain = context.Domain;

            if (string.IsNullOrEmpty(domain))
            {
                throw new ArgumentException("Domain cannot be null or empty.", nameof(handler));
            }

            var filePath = handler.FilePath;

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path cannot be null or empty.", nameof(handler));
            }

            // Only the base prefix is stripped, so "C:\Data\a\b.txt" becomes "a\b.txt" and the
            // location becomes "/Config/ExtensionData/a/b.txt".
            var relativeFilePath = filePath.TrimStart(_baseDirectoryWithTrailingDirectorySeparator);
            // The backslash is replaced explicitly rather than through
            // Path.DirectorySeparatorChar, so this mapping only matches paths that use backslash
            // separators.
            return string.Join(UriSegmentSeparatorChar.ToString(), BaseUriString, relativeFilePath.Replace(DirectorySeparatorChar, UriSegmentSeparatorChar));
        }

        /// <summary>
        /// The file path to which all the received data is written for the specified HTTP request message.
        /// </summary>
        /// <param name="context">The TwinCAT HMI server extension context for the handler to be returned.</param>
        /// <param name="httpRequest">The HTTP request message received from the TwinCAT HMI server.</param>
        /// <returns>The file path to which all the received data is written for the specified HTTP request message.</returns>
        protected sealed override string CreatePath(Context context, HttpRequestMessage httpRequest)
        {
            httpRequest.ThrowIfNull(nameof(httpRequest));

            var request = httpRequest.Request ?? throw new ArgumentException("HTTP request cannot be null.", nameof(httpRequest));
            var method = request.Method ?? throw new ArgumentException("HTTP method cannot be null.");

            if (!method.Equals(HttpMethod.Post) && !method.Equals(HttpMethod.Put))
            {
                throw new ArgumentException($"The {method} HTTP method is not supported for file upload. Only the {HttpMethod.Post} and {HttpMethod.Put} HTTP methods are supported for file upload.", nameof(httpRequest));
            }

            var resource = request.Resource;

            if (string.IsNullOrEmpty(resource))
            {
                throw new ArgumentException("HTTP resource cannot be null or empty.", nameof(httpRequest));
            }

            // The base URI plus "/" is stripped, so "/Config/ExtensionData/a/b.txt" leaves
            // "a/b.txt" relative to BaseDirectory.
            var relativeResource = resource.TrimStart(s_extendedBaseUriString);
            // GetFullPath resolves ".." segments before the prefix check, so a resource such as
            // "../x" ends outside the base and is rejected below.
            var path = Path.GetFullPath(Path.Combine(BaseDirectory, relativeResource.Replace(UriSegmentSeparatorChar, Path.DirectorySeparatorChar)));

            // Comparing against the base with its separator also rejects a path equal to the base
            // directory itself, since the result must name something beneath it.
            if (!path.StartsWith(_baseDirectoryWithTrailingDirectorySeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("HTTP resource must refer to a file underneath the base directory.", nameof(httpRequest));
            }

            return path;
        }

        /// <summary>
        /// Creates an HTTP response message for the request message associated with the specified handler.
        /// </summary>
        /// <param name="handler">The file upload HTTP request message handler that handles the received data.</param>
        /// <returns>An HTTP response message for the request message associated with the specified handler.</returns>
        protected sealed override HttpResponseMessage CreateResponse(FileUploadHttpRequestMessageHandler handler)
        {
            // A null handler means nothing was written, so the reply keeps 404 Not Found.
            var statusCode = HttpStatusConstants.NotFound;
            var headers = CreateResponseHeaders(handler);

            if (handler != null)
            {
                var httpRequest = handler.HttpRequest ?? throw new ArgumentException("HTTP request message cannot be null.");
                var request = httpRequest.Request ?? throw new ArgumentException("HTTP request cannot be null.");
                var method = request.Method ?? throw new ArgumentException("HTTP method cannot be null.");

                // Both POST and PUT start from 201 Created; only a PUT that replaced an existing
                // file is lowered to 200 OK.
                statusCode = HttpStatusConstants.Created;

                if (method.Equals(HttpMethod.Post))
                {
                    // A Location header is only added when an overridden CreateResponseHeaders
                    // returns headers that can still be changed.
                    if (!headers.IsReadOnly)
                    {
                        var location = CreateLocation(handler);

                        if (!string.IsNullOrEmpty(location))
                        {
                            headers.Add("Location", location);
                        }
                    }
                }
                else if (method.Equals(HttpMethod.Put))
                {
                    if (handler.FileExisted)
                    {
                        statusCode = HttpStatusConstants.OK;
                    }
                }
                else
                {
                    throw new ArgumentException($"The {method} HTTP method is not supported for file upload. Only the {HttpMethod.Post} and {HttpMethod.Put} HTTP methods are supported for file upload.", nameof(handler));
                }
            }

            return new HttpResponseMessage(statusCode, headers);
        }

        /// <summary>
        /// Contains the concatenation of the base URI string and URI path segment separator as a <see cref="string"/> instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string s_extendedBaseUriString = $"{BaseUriString}{UriSegmentSeparatorChar}";
    }
}
