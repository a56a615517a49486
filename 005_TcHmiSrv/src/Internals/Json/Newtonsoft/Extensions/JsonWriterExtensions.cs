/*
 * Thin Write overloads over JsonWriter. Each value overload forwards to WriteValue, and the
 * overloads taking a property name write that name first. The TimeSpan overload picks the text
 * form of a duration from the serializer's settings.
 */
using System;
using Newtonsoft.Json;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;

namespace Internals.Json.Newtonsoft.Extensions
{
    internal static class JsonWriterExtensions
    {
        /// <summary>
        /// WriteValue(byte[]) writes the bytes as a base64 string, the form GetBytesFromBase64
        /// reads back.
        /// </summary>
        public static void Write(this JsonWriter writer,
                                 byte[] bytes)
        {
             writer.WriteValue(bytes);
        }

        /// <summary>
        /// Writes a complete name/value member, so it must be called inside an object; elsewhere
        /// Json.NET throws a JsonWriterException.
        /// </summary>
        public static void Write(this JsonWriter writer,
                                 string propertyName,
                                 bool value)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 bool value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 byte value)
        {
             writer.WriteValue(value);
        }
        public static void Write(this JsonWriter writer,
                                 sbyte value)
        {
             writer.WriteValue(value);
        }
        public static void Write(this JsonWriter writer,
                                 char value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 string propertyName,
                                 int value)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 int value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 long value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 string propertyName,
                                 uint value)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteValue(value);
        }
        public static void Write(this JsonWriter writer,
                                 uint value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 ulong value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 decimal value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 double value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 float value)
        {
             writer.WriteValue(value);
        }

        /// <summary>
        /// Falls back to Json.NET's WriteValue(object), which dispatches on the runtime type of the
        /// value.
        /// </summary>
        public static void Write(this JsonWriter writer,
                                 object value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 short value)
        {
             writer.WriteValue(value);
        }
        public static void Write(this JsonWriter writer,
                                 ushort value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 string propertyName,
                                 string value)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 string value)
        {
             writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 string propertyName,
                                 DateTime value)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteValue(value);
        }

        public static void Write(this JsonWriter writer,
                                 DateTime value)
        {
             writer.WriteValue(value);
        }

        /// <summary>
        /// Only a TcHmiJsonSerializer carries duration settings. Any other serializer, including
        /// null, falls to the default branch and gets the ISO form.
        /// </summary>
        public static void Write(this JsonWriter writer,
                                 TimeSpan value,
                                 JsonSerializer serializer)
        {
            switch (serializer)
            {
                case TcHmiJsonSerializer tcHmiJsonSerializer:
                    switch (tcHmiJsonSerializer.DurationFormatHandling)
                    {
                        case DurationFormatHandling.IsoDurationFormat:
                            // ISO 8601 duration text: 90 minutes becomes "PT1H30M".
                            writer.WriteValue(global::System.Xml.XmlConvert.ToString(value));
                            break;
                        case DurationFormatHandling.MicrosoftDurationFormat:
                            // With no format string, TimeSpan's constant "c" form is used, so 90
                            // minutes becomes "01:30:00". A custom format such as @"hh\:mm" gives
                            // "01:30", formatted with the serializer's culture.
                            var format = tcHmiJsonSerializer.DurationFormatString;
                            writer.WriteValue(string.IsNullOrEmpty(format)
                                              ? value.ToString()
                                              : value.ToString(format, serializer.Culture));
                            break;
                        default:
                            // An enum value outside the two known modes throws rather than being
                            // written in some other form.
                            throw new ArgumentException("The specified duration format handling is unknown.", nameof(serializer));
                    }
                    break;
                default:
                     // Same ISO form as the IsoDurationFormat branch, so other serializers write
                     // durations that GetTimeSpan can read.
                     writer.WriteValue(global::System.Xml.XmlConvert.ToString(value));
                    break;
            }
        }
    }
}
