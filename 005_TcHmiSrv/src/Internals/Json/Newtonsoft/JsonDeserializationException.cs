/*
 * A JsonReaderException that records where in the input deserialization failed. The reader-based
 * constructors capture the reader's path and, when the reader provides them, its line number and
 * position through JsonLineInfo. These values go to the base constructor. The constructor taking
 * only an exception records no location.
 */
using System;
using System.Diagnostics;
using Internals.Json.Newtonsoft.Extensions;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft
{
    internal sealed class JsonDeserializationException : JsonReaderException
    {
        private JsonDeserializationException(string message, JsonLineInfo info, Exception innerException)
            : base(message, info.Path, info.LineNumber, info.LinePosition, innerException)
        { }

        public JsonDeserializationException(string message, JsonReader reader, Exception innerException)
            : this(message, new JsonLineInfo(reader), innerException)
        { }

        public JsonDeserializationException(string message, JsonReader reader)
            : this(message, new JsonLineInfo(reader), null)
        { }

        public JsonDeserializationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        private readonly struct JsonLineInfo : IJsonLineInfo
        {
            /// <summary>
            /// Zero marks missing line information; HasLineInfo is true only when both number and
            /// position are non-zero.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const int InvalidLineInfo = 0;

            public JsonLineInfo(JsonReader reader)
            {
                _ = reader ?? throw new ArgumentNullException(nameof(reader));

                // The path is taken even when the reader offers no line information.
                Path = reader.Path;
                if (reader is IJsonLineInfo info && info.HasLineInfo())
                {
                    LineNumber = info.LineNumber;
                    LinePosition = info.LinePosition;
                }
                else
                {
                    LineNumber = InvalidLineInfo;
                    LinePosition = InvalidLineInfo;
                }
            }

            public string Path { get; }
            public int LineNumber { get; }
            public int LinePosition { get; }

            bool IJsonLineInfo.HasLineInfo()
            {
                return LineNumber != InvalidLineInfo && LinePosition != InvalidLineInfo;
            }
        }
    }
}
