/*
 * Converts Context instances to and from JSON text through TcHmiJsonSerializer, always with
 * ContextJsonConverter.DefaultConverter. Unlike the sibling extension classes, it has no
 * advanced-conversion switch.
 */
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class ContextExtensions
    {
        public static string ToJson(this Context value, bool format)
            => TcHmiJsonSerializer.Serialize(ContextJsonConverter.DefaultConverter, value, format);

        public static string ToJson(this Context value)
            => TcHmiJsonSerializer.Serialize(ContextJsonConverter.DefaultConverter, value);

        public static Context FromJson(string value)
            => TcHmiJsonSerializer.Deserialize(ContextJsonConverter.DefaultConverter, value);
    }
}
