/*
 * Converts Alarm instances to and from JSON text through TcHmiJsonSerializer. The advanced flag
 * selects AlarmJsonConverter.AdvancedConverter, and every other path uses
 * AlarmJsonConverter.DefaultConverter.
 */
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class AlarmExtensions
    {
        public static string ToJson(this Alarm value, bool format, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Serialize(enableAdvancedConversions ? AlarmJsonConverter.AdvancedConverter : AlarmJsonConverter.DefaultConverter, value, format);

        public static string ToJson(this Alarm value, bool format)
            => ToJson(value, format, enableAdvancedConversions: false);

        /// <summary>
        /// Omits the format argument, so the output gets the default formatting of
        /// TcHmiJsonSerializer.Serialize rather than an explicit false.
        /// </summary>
        public static string ToJson(this Alarm value)
            => TcHmiJsonSerializer.Serialize(AlarmJsonConverter.DefaultConverter, value);

        /// <summary>
        /// This is not an extension method, since it takes the JSON text, so it must be called on
        /// AlarmExtensions directly.
        /// </summary>
        public static Alarm FromJson(string value, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Deserialize(enableAdvancedConversions ? AlarmJsonConverter.AdvancedConverter : AlarmJsonConverter.DefaultConverter, value);

        public static Alarm FromJson(string value)
            => FromJson(value, enableAdvancedConversions: false);
    }
}
