/*
 * Json conversion helpers for Message that pass the value and a converter to TcHmiJsonSerializer.
 * The advanced converter is chosen only when enableAdvancedConversions is true; otherwise the
 * default converter is used.
 */
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class MessageExtensions
    {
        public static string ToJson(this Message value, bool format, bool enableAdvancedConversions) => TcHmiJsonSerializer.Serialize(enableAdvancedConversions ? MessageJsonConverter.AdvancedConverter : MessageJsonConverter.DefaultConverter, value, format);
        public static string ToJson(this Message value, bool format) => ToJson(value, format, enableAdvancedConversions: false);
        /// <summary>
        /// Passes no format flag, leaving formatting to the serializer overload without that
        /// argument.
        /// </summary>
        public static string ToJson(this Message value) => TcHmiJsonSerializer.Serialize(MessageJsonConverter.DefaultConverter, value);
        /// <summary>
        /// FromJson is a plain static method, not an extension on string, so it must be called
        /// through the class.
        /// </summary>
        public static Message FromJson(string value, bool enableAdvancedConversions) => TcHmiJsonSerializer.Deserialize(enableAdvancedConversions ? MessageJsonConverter.AdvancedConverter : MessageJsonConverter.DefaultConverter, value);
        public static Message FromJson(string value) => FromJson(value, enableAdvancedConversions: false);
    }
}
