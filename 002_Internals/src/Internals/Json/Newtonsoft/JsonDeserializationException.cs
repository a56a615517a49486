/*
 * Reader-side exception that records where in the JSON an error occurred. JsonLineInfo snapshots
 * the reader's path, line and position when the exception is built, using 0 for both numbers when
 * the reader offers no line info, and the private constructor hands those values to the
 * JsonReaderException base.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft;

internal class JsonDeserializationException : JsonReaderException
{
    private readonly struct JsonLineInfo : IJsonLineInfo
    {
        #region Fields

        /// <summary>
        /// Stored for both line and position when the reader cannot supply them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int InvalidLineInfo = 0;

        #endregion

        #region Constructors

        public JsonLineInfo(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            Path = reader.Path;
            if (reader is IJsonLineInfo lineInfo && lineInfo.HasLineInfo())
            {
                LineNumber = lineInfo.LineNumber;
                LinePosition = lineInfo.LinePosition;
            }
            else
            {
                LineNumber = InvalidLineInfo;
                LinePosition = InvalidLineInfo;
            }
        }

        #endregion

        #region Properties

        public string Path { get; }

        public int LineNumber { get; }

        public int LinePosition { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Line info counts as present only when neither number is the 0 placeholder.
        /// </summary>
        bool IJsonLineInfo.HasLineInfo()
            => LineNumber != InvalidLineInfo && LinePosition != InvalidLineInfo;

        #endregion
    }

    private JsonDeserializationException(string message, JsonLineInfo info, Exception innerException)
        : base(message, info.Path, info.LineNumber, info.LinePosition, innerException)
    {
    }

    public JsonDeserializationException(string message, JsonReader reader, Exception innerException)
        : this(message, new JsonLineInfo(reader), innerException)
    {
    }

    public JsonDeserializationException(string message, JsonReader reader)
        : this(message, new JsonLineInfo(reader), null!)
    {
    }

    /// <summary>
    /// This form records no path or position.
    /// </summary>
    public JsonDeserializationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
