/*
 * Writes JSON through thin Write overloads that forward to JsonWriter.WriteValue, some first
 * writing a property name so a name and its value go out in one call. Most overloads keep
 * Newtonsoft's own output format; TimeSpan is instead written as an XmlConvert duration string,
 * which JsonReaderExtensions.GetTimeSpan parses back.
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Extensions;

internal static class JsonWriterExtensions
{
    /// <summary>
    /// WriteValue writes a byte array as a base64 string, the form GetBytesFromBase64 decodes.
    /// </summary>
    public static void Write(this JsonWriter writer, byte[] bytes)
    {
        writer.WriteValue(bytes);
    }

    /// <summary>
    /// The writer must be where a property name is allowed, that is inside an object; otherwise
    /// Newtonsoft throws a JsonWriterException.
    /// </summary>
    public static void Write(this JsonWriter writer, string propertyName, bool value)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, bool value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, byte value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, sbyte value)
    {
        writer.WriteValue(value);
    }

    /// <summary>
    /// A char is written as a one-character string.
    /// </summary>
    public static void Write(this JsonWriter writer, char value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, string propertyName, int value)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, int value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, long value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, string propertyName, uint value)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, uint value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, ulong value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, decimal value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, double value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, float value)
    {
        writer.WriteValue(value);
    }

    /// <summary>
    /// The value's runtime type picks the output; a call with a string or number argument binds to
    /// the more specific overload instead of this one.
    /// </summary>
    public static void Write(this JsonWriter writer, object value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, short value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, ushort value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, string propertyName, string value)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, string value)
    {
        writer.WriteValue(value);
    }

    public static void Write(this JsonWriter writer, string propertyName, DateTime value)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteValue(value);
    }

    /// <summary>
    /// The text form of the date follows the writer's date format settings.
    /// </summary>
    public static void Write(this JsonWriter writer, DateTime value)
    {
        writer.WriteValue(value);
    }

    /// <summary>
    /// XmlConvert gives an ISO 8601 duration, so 90 minutes becomes "PT1H30M".
    /// </summary>
    public static void Write(this JsonWriter writer, TimeSpan value)
    {
        writer.WriteValue(XmlConvert.ToString(value));
    }
}
