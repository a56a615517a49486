/*
 * Reading helpers for Json.NET readers. LoadToken, CreateReader and ToObject consume the whole
 * current value, nested content included, into a JToken. The Get* methods only convert the current
 * token's Value through Convert and do not advance the reader.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Internals.Json.Newtonsoft.Extensions
{
    internal static class JsonReaderExtensions
    {
        private static JToken LoadToken(this JsonReader reader)
        {
            return JToken.Load(reader);
        }

        /// <summary>
        /// Buffers the current value and returns a separate reader over it, so the value can still
        /// be read after the original reader has moved past it.
        /// </summary>
        public static JsonReader CreateReader(this JsonReader reader)
        {
            var token = reader.LoadToken();
            return token.CreateReader();
        }

        /// <summary>
        /// Reads the next JSON token from the source and converts it to an object of the specified type.
        /// </summary>
        /// <returns>The converted object.</returns>
        public static object ToObject(this JsonReader reader, Type type, JsonSerializer serializer)
        {
            // A null type is rejected before any token is consumed, so on that failure the reader
            // position is unchanged.
            _ = type ?? throw new ArgumentNullException(nameof(type));

            var token = reader.LoadToken();
            return token.ToObject(type, serializer);
        }

        /// <summary>
        /// Convert.To* on a null Value, as for a JSON null, returns the type's default (0, false or
        /// '\0') instead of throwing. Out-of-range numbers throw OverflowException.
        /// </summary>
        public static char GetChar(this JsonReader reader)
        {
            return Convert.ToChar(reader.Value);
        }

        public static TimeSpan GetTimeSpan(this JsonReader reader)
        {
            // Expects an ISO 8601 duration string: "PT1H30M" gives 01:30:00.
            return global::System.Xml.XmlConvert.ToTimeSpan(reader.GetString());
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
            // A null Value becomes an empty string through GetString, and so an empty array.
            return Convert.FromBase64String(reader.GetString());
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
        /// Floating-point values are rounded to even, so 2.5 reads as 2 and 3.5 as 4.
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
        /// Convert.ToString turns a null Value into an empty string, not null.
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
}
