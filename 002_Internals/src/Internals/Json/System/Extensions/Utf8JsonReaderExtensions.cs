/*
 * Adds small reading helpers to Utf8JsonReader: parking a copy on a value while moving the
 * original past it, deserializing at the current position, and reading a char or a TimeSpan.
 */
using System;
using System.Text.Json;
using System.Xml;

// ReSharper disable once CheckNamespace

namespace Internals.Json.System.Extensions
{
    internal static class Utf8JsonReaderExtensions
    {
        /// <summary>
        /// Returns a copy still on the current token and skips the original past the whole value,
        /// so the copy can read the value later while the original moves on.
        /// </summary>
        public static Utf8JsonReader CreateReader(this ref Utf8JsonReader reader)
        {
            var ret = reader;

            reader.Skip();

            return ret;
        }

        public static object ToObject(this ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return JsonSerializer.Deserialize(ref reader, type, options);
        }

        public static char GetChar(this ref Utf8JsonReader reader)
        {
            // A char is stored as its UTF-16 code number, so 65 reads as 'A'.
            return Convert.ToChar(reader.GetUInt16());
        }

        public static TimeSpan GetTimeSpan(this ref Utf8JsonReader reader)
        {
            // Parses an XML duration such as PT1H30M, the form produced by the TimeSpan writer
            // extension.
            return XmlConvert.ToTimeSpan(reader.GetString());
        }
    }
}
