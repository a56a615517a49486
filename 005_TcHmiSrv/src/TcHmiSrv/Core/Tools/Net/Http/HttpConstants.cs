/*
 * Shared string constants for the HTTP types, plus one empty read-only map that
 * HttpRequest.ParseRequest passes as query parameters when the request line has no '?'.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TcHmiSrv.Core.Tools.Net.Http
{
    /// <summary>
    ///     Provides a collection of helper constants which are used for the HTTP-related classes.
    /// </summary>
    internal static class HttpConstants
    {
        public const string PropertyNameId = "id";

        public const string PropertyNameRequest = "request";

        public const string PropertyNameStatus = "status";

        public const string PropertyNameHeaders = "headers";

        public const string PropertyNameBody = "body";

        public const string PropertyNameNext = "next";

        public const string PropertyNameCanceled = "canceled";

        /// <summary>
        /// ParseRequest requires this prefix after the second space and parses the rest with
        /// Version.Parse, so "HTTP/1.1" yields version 1.1.
        /// </summary>
        public const string ProtocolVersionPrefix = "HTTP/";

        /// <summary>
        /// This dictionary is only wrapped below, so the shared read-only view stays empty.
        /// </summary>
        private static readonly Dictionary<string, IEnumerable<string>> s_emptyDictionary = new Dictionary<string, IEnumerable<string>>(0);

        public static readonly ReadOnlyDictionary<string, IEnumerable<string>> EmptyReadOnlyDictionary =
            new ReadOnlyDictionary<string, IEnumerable<string>>(s_emptyDictionary);
    }
}
