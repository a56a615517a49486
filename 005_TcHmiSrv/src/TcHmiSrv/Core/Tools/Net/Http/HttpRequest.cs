using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace TcHmiSrv.Core.Tools.Net.Http
{
    /// <summary>
    ///     Represents the request line of a HTTP request.
    /// </summary>
    public class HttpRequest
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const char QueryPairSeparator = '=';

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const char QuerySeparator = '?';

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const char RequestSeparator = ' ';

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ProtocolVersionPrefix = HttpConstants.ProtocolVersionPrefix;

        /// <summary>
        /// Both '&amp;' and ';' separate pairs; formatting always writes the first, so ';' input
        /// comes back as '&amp;'.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] s_queryPairDelimiters = {'&', ';'};

        /// <summary>
        ///     Initializes a new instance of the <see cref="HttpRequest" /> class.
        /// </summary>
        /// <param name="method">The request's HTTP method.</param>
        /// <param name="resource">The request's requested resource.</param>
        /// <param name="queryParameters">The request's query options as a key / value pair collection.</param>
        /// <param name="protocolVersion">The request's used HTTP protocol version.</param>
        /// <exception cref="ArgumentNullException">
        ///     <para><paramref name="method" /> is <see langword="null" />.</para>
        ///     <para>- or -</para>
        ///     <para><paramref name="queryParameters" /> is <see langword="null" />.</para>
        ///     <para>- or -</para>
        ///     <para><paramref name="protocolVersion" /> is <see langword="null" />.</para>
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="resource" /> is <see langword="null" /> or empty.</exception>
        public HttpRequest(HttpMethod method, string resource, IReadOnlyDictionary<string, IEnumerable<string>> queryParameters, Version protocolVersion)
        {
            Method = method ?? throw new ArgumentNullException(nameof(method));

            // An empty resource is rejected even though the parsing code could otherwise produce
            // one, for example "GET  HTTP/1.1".
            _ = resource.ThrowIfNullOrEmpty(nameof(resource));

            Resource = resource;
            // The dictionary passed in is wrapped, not copied, by this constructor.
            QueryParameters = new Collections.MultiValueReadOnlyDictionary<string, string>(queryParameters ?? throw new ArgumentNullException(nameof(queryParameters)));
            ProtocolVersion = protocolVersion ?? throw new ArgumentNullException(nameof(protocolVersion));
        }

        /// <summary>
        ///     Gets the HTTP method specified in the message.
        /// </summary>
        /// <value>The HTTP method specified in the message.</value>
        public HttpMethod Method { get; }

        /// <summary>
        ///     Gets the resource that is being requested.
        /// </summary>
        /// <value>The resource that is being requested.</value>
        public string Resource { get; }

        /// <summary>
        ///     Gets the options that are specified to refine the request in the query string.
        /// </summary>
        /// <value>The options that are specified to refine the request in the query string.</value>
        public Collections.MultiValueReadOnlyDictionary<string, string> QueryParameters { get; }

        /// <summary>
        ///     Gets the HTTP protocol version used by the client.
        /// </summary>
        /// <value>The HTTP protocol version used by the client.</value>
        public Version ProtocolVersion { get; }

        /// <summary>
        ///     Gets an HTTP method for an HTTP request.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>An HTTP method.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="method" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="method" /> is an empty string ("").</exception>
        /// <exception cref="System.FormatException"><paramref name="method" /> has leading or trailing whitespace or contains non-ASCII characters.</exception>
        public static HttpMethod ParseMethod(string method)
        {
            _ = method.ThrowIfNullOrEmpty(nameof(method));

            // Only exact uppercase names map to the shared instances; other casings, such as
            // "get", become new custom methods.
            switch (method)
            {
                case "DELETE":
                    return HttpMethod.Delete;

                case "GET":
                    return HttpMethod.Get;

                case "HEAD":
                    return HttpMethod.Head;

                case "OPTIONS":
                    return HttpMethod.Options;

                case "POST":
                    return HttpMethod.Post;

                case "PUT":
                    return HttpMethod.Put;

                case "TRACE":
                    return HttpMethod.Trace;

                default:
                    return new HttpMethod(method);
            }
        }

        /// <summary>
        ///     Parses the specified option string as defined by RFC 3986 into a sequence of key / value pairs ordered by the
        ///     string's appearance.
        /// </summary>
        /// <param name="queryParameters">The query parameters string.</param>
        /// <returns>A collection of key / value pairs representing the query parameters.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="queryParameters" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="queryParameters" /> is an empty string ("").</exception>
        /// <exception cref="System.FormatException">A query parameter is missing the separator, the key or the value.</exception>
        /// <remarks>
        ///     Both separators, <i>ampersand</i> and <i>semicolon</i>, are treated equal and valid.
        ///     <para />
        ///     Only non-empty keys and non-empty values are accepted.
        /// </remarks>
        /// <seealso href="http://tools.ietf.org/html/rfc3986">
        ///     RFC 3986 - Uniform Resource Identifier (URI): Generic Syntax - Options
        /// </seealso>
        public static Dictionary<string, IEnumerable<string>> ParseQueryParameters(string queryParameters)
        {
            _ = queryParameters.ThrowIfNullOrEmpty(nameof(queryParameters));

            // Empty pairs, for example from "a=1&&b=2" or a trailing '&', have no '=' and throw.
            var pairs = queryParameters.Split(s_queryPairDelimiters);

            var dictionary = new Dictionary<string, IEnumerable<string>>(pairs.Length);
            foreach (var pair in pairs)
            {
                var separatorIndex = pair.IndexOf(QueryPairSeparator);
                if (separatorIndex < 0)
                {
                    throw new FormatException(string.Format(CultureInfo.CurrentCulture, "Query parameter is missing the '{0}' separator: {1}", QueryPairSeparator, pair));
                }

                // Only the first '=' splits a pair, so "a=b=c" gives key "a" and value "b=c".
                var key = pair.Substring(0, separatorIndex);
                if (string.IsNullOrEmpty(key))
                {
                    throw new FormatException($"Query parameter is missing the key: {pair}");
                }

                // The key and value are kept as written; percent-encoding is not decoded.
                var value = pair.Substring(separatorIndex + 1);
                if (string.IsNullOrEmpty(value))
                {
                    throw new FormatException($"Query parameter is missing the value: {pair}");
                }

                if (dictionary.TryGetValue(key, out var parameters))
                {
                    // Repeated keys collect their values in order of appearance; Append builds a
                    // lazy chain on each repeat.
                    dictionary[key] = parameters.Append(value);
                }
                else
                {
                    dictionary.Add(key, new[] {value});
                }
            }

            return dictionary;
        }

        /// <summary>
        ///     Parses the specified HTTP-Request string which needs to follow the rules described in
        ///     <see href="http://tools.ietf.org/html/rfc2616">RFC 2616</see> HTTP 1.1 to an actual <see cref="HttpRequest" /> object.
        /// </summary>
        /// <param name="request">The HTTP request string.</param>
        /// <returns>An <see cref="HttpRequest" /> object.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="request" /> is <see langword="null" />.</exception>
        /// <exception cref="System.FormatException">An invalid HTTP request string has been encountered.</exception>
        /// <exception cref="ArgumentException"><paramref name="request" /> is empty.</exception>
        /// <seealso href="http://tools.ietf.org/html/rfc2616">RFC 2616</seealso>
        public static HttpRequest ParseRequest(string request)
        {
            _ = request.ThrowIfNullOrEmpty(nameof(request));

            // The method ends at the first space; a leading space gives an empty method, which
            // ParseMethod rejects.
            var methodIndex = request.IndexOf(RequestSeparator);
            if (methodIndex < 0)
            {
                throw new FormatException($"HTTP request is missing the resource: {request}");
            }

            var method = ParseMethod(request.Substring(0, methodIndex));

            var resourceIndex = methodIndex + 1;
            // The resource ends at the next space, so a resource with spaces would leave the rest
            // to be read as the version.
            var protocolIndex = request.IndexOf(RequestSeparator, resourceIndex);
            if (protocolIndex < 0)
            {
                throw new FormatException($"HTTP request is missing the resource or protocol version: {request}");
            }

            var resourceLength = protocolIndex - resourceIndex;

            // Everything after the second space must be the version, for example "HTTP/1.1"; any
            // trailing text makes Version.Parse throw.
            var resourceAndVersion = request.Substring(protocolIndex + 1);
            if (!resourceAndVersion.StartsWith(ProtocolVersionPrefix, StringComparison.Ordinal))
            {
                throw new FormatException($"HTTP request is missing the protocol: {request}");
            }

            var version = Version.Parse(resourceAndVersion.Substring(ProtocolVersionPrefix.Length));

            // The '?' is searched only inside the resource, so a '?' after the protocol is
            // ignored.
            var queryIndex = request.IndexOf(QuerySeparator, resourceIndex, resourceLength);
            if (queryIndex < 0)
            {
                return new HttpRequest(method, request.Substring(resourceIndex, resourceLength), HttpConstants.EmptyReadOnlyDictionary, version);
            }

            var optionsIndex = queryIndex + 1;
            // A '?' with nothing after it passes an empty string to ParseQueryParameters, which
            // throws.
            return new HttpRequest(method, request.Substring(resourceIndex, queryIndex - resourceIndex), ParseQueryParameters(request.Substring(optionsIndex, protocolIndex - optionsIndex)), version);
        }

        public override string ToString()
        {
            var buffer = new List<string>
                         {
                             Method.Method
                         };

            // Count is the number of keys; each key can contribute several values, so the list may
            // grow past this capacity.
            var queryParameterCount = QueryParameters.Count;
            if (queryParameterCount > 0)
            {
                var queryParameters = new List<string>(queryParameterCount);
                foreach (var queryParameter in QueryParameters)
                {
                    foreach (var value in queryParameter.Value)
                    {
                        queryParameters.Add(queryParameter.Key + QueryPairSeparator + value);
                    }
                }

                buffer.Add(Resource + QuerySeparator + string.Join(s_queryPairDelimiters[0].ToString(), queryParameters));
            }
            else
            {
                buffer.Add(Resource);
            }

            // Only major and minor are written, for example 1.1 becomes "HTTP/1.1"; ToString(2)
            // throws if the version has no minor part.
            buffer.Add(ProtocolVersionPrefix + ProtocolVersion.ToString(2));

            return string.Join(RequestSeparator.ToString(), buffer);
        }
    }
}
