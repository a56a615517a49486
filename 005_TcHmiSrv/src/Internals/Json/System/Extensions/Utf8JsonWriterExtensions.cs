/*
 * Gives Utf8JsonWriter one Write name overloaded by value type, each forwarding to the matching
 * writer call. Overloads with a property name write a complete name and value pair and belong
 * inside an object. The others write a bare value, usable as an array element, a top-level value
 * or after WritePropertyName. Bytes become a Base64 string, DateTime uses the writer's own date
 * format and TimeSpan an XML schema duration.
 */
using System;
using System.Text.Json;
using System.Xml;
using JetBrains.Annotations;

namespace Internals.Json.System.Extensions
{
    internal static class Utf8JsonWriterExtensions
    {
        #region Methods

        public static void Write([NotNull] this Utf8JsonWriter writer, ReadOnlySpan<byte> bytes)
        {
            // Example: the bytes 0x01 0x02 0x03 are written as the string "AQID".
            writer.WriteBase64StringValue(bytes);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, [NotNull] string propertyName, bool value)
        {
            writer.WriteBoolean(propertyName, value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, bool value)
        {
            writer.WriteBooleanValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, [NotNull] string propertyName, int value)
        {
            writer.WriteNumber(propertyName, value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, int value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, long value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, [NotNull] string propertyName, uint value)
        {
            writer.WriteNumber(propertyName, value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, uint value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, ulong value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, decimal value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, double value)
        {
            writer.WriteNumberValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, [NotNull] string propertyName, string value)
        {
            writer.WriteString(propertyName, value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, string value)
        {
            writer.WriteStringValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, [NotNull] string propertyName, DateTime value)
        {
            writer.WriteString(propertyName, value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, DateTime value)
        {
            // Utf8JsonWriter writes DateTime in its ISO 8601 round-trip form, with the 'Z' or
            // offset that the value's Kind implies.
            writer.WriteStringValue(value);
        }

        public static void Write([NotNull] this Utf8JsonWriter writer, TimeSpan value)
        {
            // XmlConvert yields an xs:duration string, for example "PT1H30M" for ninety minutes,
            // which XmlConvert.ToTimeSpan reads back but TimeSpan.Parse does not.
            writer.WriteStringValue(XmlConvert.ToString(value));
        }

        #endregion
    }
}
