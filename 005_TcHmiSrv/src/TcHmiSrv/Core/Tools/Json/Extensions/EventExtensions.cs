/*
 * Converts Event instances to and from JSON text through TcHmiJsonSerializer. The advanced flag
 * selects EventJsonConverter.AdvancedConverter, and every other path uses
 * EventJsonConverter.DefaultConverter.
 */
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class EventExtensions
    {
        public static string ToJson(this Event value, bool format, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Serialize(enableAdvancedConversions ? EventJsonConverter.AdvancedConverter : EventJsonConverter.DefaultConverter, value, format);

        public static string ToJson(this Event value, bool format)
            => ToJson(value, format, enableAdvancedConversions: false);

        /// <summary>
        /// Omits the format argument, so the output gets the default formatting of
        /// TcHmiJsonSerializer.Serialize rather than an explicit false.
        /// </summary>
        public static string ToJson(this Event value)
            => TcHmiJsonSerializer.Serialize(EventJsonConverter.DefaultConverter, value);

        /// <summary>
        /// This is not an extension method, since it takes the JSON text, so it must be called on
        /// EventExtensions directly.
        /// </summary>
        public static Event FromJson(string value, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Deserialize(enableAdvancedConversions ? EventJsonConverter.AdvancedConverter : EventJsonConverter.DefaultConverter, value);

        public static Event FromJson(string value)
            => FromJson(value, enableAdvancedConversions: false);
    }
}
