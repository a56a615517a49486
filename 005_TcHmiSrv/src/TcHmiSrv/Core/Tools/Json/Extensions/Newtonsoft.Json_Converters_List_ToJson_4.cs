/*
 * Json conversion helpers for Value built the same way as the Message ones: the advanced
 * ValueJsonConverter is used only on request, otherwise the default one.
 */
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class ValueExtensions
    {
        public static string ToJson(this Value value, bool format, bool enableAdvancedConversions) => TcHmiJsonSerializer.Serialize(enableAdvancedConversions ? ValueJsonConverter.AdvancedConverter : ValueJsonConverter.DefaultConverter, value, format);
        public static string ToJson(this Value value, bool format) => ToJson(value, format, enableAdvancedConversions: false);
        public static string ToJson(this Value value) => TcHmiJsonSerializer.Serialize(ValueJsonConverter.DefaultConverter, value);
        public static Value FromJson(string value, bool enableAdvancedConversions) => TcHmiJsonSerializer.Deserialize(enableAdvancedConversions ? ValueJsonConverter.AdvancedConverter : ValueJsonConverter.DefaultConverter, value);
        /// <summary>
        /// Unlike the Message helper, this FromJson is an extension on string, so a Json string can
        /// call FromJson() directly.
        /// </summary>
        public static Value FromJson(this string value) => FromJson(value, enableAdvancedConversions: false);
        /// <summary>
        /// Wraps the value in a new JsonValue without serializing it.
        /// </summary>
        public static JsonValue ToJsonValue(this Value value) => new JsonValue(value);
    }
}
