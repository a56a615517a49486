/*
 * Converts CommandGroup instances to and from JSON text through TcHmiJsonSerializer. The advanced
 * flag selects CommandGroupJsonConverter.AdvancedConverter, and every other path uses
 * CommandGroupJsonConverter.DefaultConverter.
 */
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class CommandGroupExtensions
    {
        public static string ToJson(this CommandGroup value, bool format, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Serialize(enableAdvancedConversions ? CommandGroupJsonConverter.AdvancedConverter : CommandGroupJsonConverter.DefaultConverter, value, format);

        public static string ToJson(this CommandGroup value, bool format)
            => ToJson(value, format, enableAdvancedConversions: false);

        /// <summary>
        /// Omits the format argument, so the output gets the default formatting of
        /// TcHmiJsonSerializer.Serialize rather than an explicit false.
        /// </summary>
        public static string ToJson(this CommandGroup value)
            => TcHmiJsonSerializer.Serialize(CommandGroupJsonConverter.DefaultConverter, value);

        /// <summary>
        /// This is not an extension method, since it takes the JSON text, so it must be called on
        /// CommandGroupExtensions directly.
        /// </summary>
        public static CommandGroup FromJson(string value, bool enableAdvancedConversions)
            => TcHmiJsonSerializer.Deserialize(enableAdvancedConversions ? CommandGroupJsonConverter.AdvancedConverter : CommandGroupJsonConverter.DefaultConverter, value);

        public static CommandGroup FromJson(string value)
            => FromJson(value, enableAdvancedConversions: false);
    }
}
