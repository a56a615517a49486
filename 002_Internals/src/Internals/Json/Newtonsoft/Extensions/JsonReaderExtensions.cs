/*
 * Reads the current JsonReader value as a chosen primitive by passing reader.Value through
 * Convert, and buffers whole values as JTokens. CreateReader and ToObject share LoadToken, which
 * consumes the current token with any nested content, so the source reader ends up past that
 * value. GetTimeSpan and GetBytesFromBase64 read the value as text through GetString, matching the
 * string forms JsonWriterExtensions writes.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Internals.Json.Newtonsoft.Extensions;

internal static class JsonReaderExtensions
{
    /// <summary>
    /// JToken.Load leaves the reader on the value's last token, such as the closing brace of an
    /// object.
    /// </summary>
    private static JToken LoadToken(this JsonReader reader)
    {
        return JToken.Load(reader);
    }

    /// <summary>
    /// The new reader walks a buffered copy, independent of where the source reader goes next.
    /// </summary>
    public static JsonReader CreateReader(this JsonReader reader)
    {
        var token = LoadToken(reader);
        return token.CreateReader();
    }

    /// <summary>
    /// Checking type before LoadToken leaves the reader unmoved on a null argument.
    /// </summary>
    public static object ToObject(this JsonReader reader, Type type, JsonSerializer serializer)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        var token = LoadToken(reader);
        return token.ToObject(type, serializer);
    }

    public static char GetChar(this JsonReader reader)
    {
        return Convert.ToChar(reader.Value);
    }

    public static TimeSpan GetTimeSpan(this JsonReader reader)
    {
        return XmlConvert.ToTimeSpan(reader.GetString());
    }

    public static bool GetBoolean(this JsonReader reader)
    {
        return Convert.ToBoolean(reader.Value);
    }

    public static byte GetByte(this JsonReader reader)
    {
        return Convert.ToByte(reader.Value);
    }

    public static byte[] GetBytesFromBase64(this JsonReader reader)
    {
        return Convert.FromBase64String(reader.GetString()!);
    }

    public static DateTime GetDateTime(this JsonReader reader)
    {
        return Convert.ToDateTime(reader.Value);
    }

    public static decimal GetDecimal(this JsonReader reader)
    {
        return Convert.ToDecimal(reader.Value);
    }

    public static double GetDouble(this JsonReader reader)
    {
        return Convert.ToDouble(reader.Value);
    }

    public static short GetInt16(this JsonReader reader)
    {
        return Convert.ToInt16(reader.Value);
    }

    /// <summary>
    /// Newtonsoft usually gives integers as long and fractions as double; Convert rounds half to
    /// even, so 2.5 gives 2, and 3000000000 throws OverflowException.
    /// </summary>
    public static int GetInt32(this JsonReader reader)
    {
        return Convert.ToInt32(reader.Value);
    }

    public static long GetInt64(this JsonReader reader)
    {
        return Convert.ToInt64(reader.Value);
    }

    public static sbyte GetSByte(this JsonReader reader)
    {
        return Convert.ToSByte(reader.Value);
    }

    public static float GetSingle(this JsonReader reader)
    {
        return Convert.ToSingle(reader.Value);
    }

    /// <summary>
    /// A JSON null has a null Value, which Convert.ToString turns into an empty string.
    /// </summary>
    public static string GetString(this JsonReader reader)
    {
        return Convert.ToString(reader.Value);
    }

    public static ushort GetUInt16(this JsonReader reader)
    {
        return Convert.ToUInt16(reader.Value);
    }

    public static uint GetUInt32(this JsonReader reader)
    {
        return Convert.ToUInt32(reader.Value);
    }

    public static ulong GetUInt64(this JsonReader reader)
    {
        return Convert.ToUInt64(reader.Value);
    }
}
