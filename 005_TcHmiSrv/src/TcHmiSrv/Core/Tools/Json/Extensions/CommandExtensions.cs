/*
 * Converts Command instances to and from JSON text through TcHmiJsonSerializer. The advanced flag
 * selects CommandJsonConverter.AdvancedConverter, and every other path uses
 * CommandJsonConverter.DefaultConverter.
 */
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class CommandExtensions
    {
        public static string ToJson(this Command value, bool format, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Serialize(enableAdvancedConversions ? CommandJsonConverter.AdvancedConverter : CommandJsonConverter.DefaultConverter, value, format);

        public static string ToJson(this Command value, bool format)
            => ToJson(value, format, enableAdvancedConversions: false);

        /// <summary>
        /// Omits the format argument, so the output gets the default formatting of
        /// TcHmiJsonSerializer.Serialize rather than an explicit false.
        /// </summary>
        public static string ToJson(this Command value)
            => TcHmiJsonSerializer.Serialize(CommandJsonConverter.DefaultConverter, value);

        /// <summary>
        /// This is not an extension method, since it takes the JSON text, so it must be called on
        /// CommandExtensions directly.
        /// </summary>
        public static Command FromJson(string value, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Deserialize(enableAdvancedConversions ? CommandJsonConverter.AdvancedConverter : CommandJsonConverter.DefaultConverter, value);

        public static Command FromJson(string value)
            => FromJson(value, enableAdvancedConversions: false);
    }
}
