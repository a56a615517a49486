/*
 * Extension helpers for Utf8JsonReader that read a value as an object of a runtime type, a char or
 * a TimeSpan, or copy the reader at a value while advancing the original past it.
 */
using System;
using System.Text.Json;
using System.Xml;


namespace Internals.Json.System.Extensions
{
    internal static class Utf8JsonReaderExtensions
    {
        public static Utf8JsonReader CreateReader(this ref Utf8JsonReader reader)
        {
            // The struct copy keeps the start position before Skip moves the original past the
            // whole value.
            var result = reader;
            reader.Skip();
            return result;
        }

        public static object ToObject(this ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return JsonSerializer.Deserialize(ref reader, type, options);
        }

        public static char GetChar(this ref Utf8JsonReader reader)
        {
            return Convert.ToChar(reader.GetUInt16());
        }

        public static TimeSpan GetTimeSpan(this ref Utf8JsonReader reader)
        {
            return XmlConvert.ToTimeSpan(reader.GetString());
        }
    }
}
