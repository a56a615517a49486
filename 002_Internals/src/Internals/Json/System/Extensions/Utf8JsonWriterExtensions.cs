/*
 * Gives Utf8JsonWriter a Write overload for each supported value type, some of them also with a
 * property name, so converter code can call Write for any of these types. Most overloads forward
 * to the matching built-in method. Byte spans go out as Base64 text, and TimeSpan goes out as an
 * XML duration string that GetTimeSpan reads back.
 */
using System;
using System.Text.Json;
using System.Xml;

// ReSharper disable once CheckNamespace

namespace Internals.Json.System.Extensions
{
    internal static class Utf8JsonWriterExtensions
    {
        /// <summary>
        /// Base64 encodes the bytes into one JSON string; for example, bytes 1, 2, 3 become "AQID".
        /// </summary>
        public static void Write(this Utf8JsonWriter writer, ReadOnlySpan<byte> bytes)
        {
            writer.WriteBase64StringValue(bytes);
        }

        public static void Write(this Utf8JsonWriter writer, string propertyName, bool value)
        {
            writer.WriteBoolean(propertyName, value);
        }

        public static void Write(this Utf8JsonWriter writer, bool value)
        {
            writer.WriteBooleanValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, string propertyName, int value)
        {
            writer.WriteNumber(propertyName, value);
        }

        public static void Write(this Utf8JsonWriter writer, int value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, long value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, string propertyName, uint value)
        {
            writer.WriteNumber(propertyName, value);
        }

        public static void Write(this Utf8JsonWriter writer, uint value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, ulong value)
        {
            writer.WriteNumberValue(value);
        }

        /// <summary>
        /// A decimal is written with its own digits instead of being converted through double.
        /// </summary>
        public static void Write(this Utf8JsonWriter writer, decimal value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, double value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, string propertyName, string value)
        {
            writer.WriteString(propertyName, value);
        }

        public static void Write(this Utf8JsonWriter writer, string value)
        {
            writer.WriteStringValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, string propertyName, DateTime value)
        {
            // DateTime goes out as a string in the writer's own ISO 8601 format.
            writer.WriteString(propertyName, value);
        }

        public static void Write(this Utf8JsonWriter writer, DateTime value)
        {
            writer.WriteStringValue(value);
        }

        public static void Write(this Utf8JsonWriter writer, TimeSpan value)
        {
            // XmlConvert writes an ISO 8601 duration: 90 minutes becomes PT1H30M, and a negative
            // span gets a leading minus.
            writer.WriteStringValue(XmlConvert.ToString(value));
        }
    }
}
