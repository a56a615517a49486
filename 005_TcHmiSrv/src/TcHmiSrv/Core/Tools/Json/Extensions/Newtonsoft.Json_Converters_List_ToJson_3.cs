/*
 * Json helpers for Session that always use SessionJsonConverter.DefaultConverter with
 * TcHmiJsonSerializer. There is no advanced-conversion choice, unlike the Message and Value
 * helpers.
 */
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.Json.Newtonsoft;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    public static class SessionExtensions
    {
        public static string ToJson(this Session value, bool format) => TcHmiJsonSerializer.Serialize(SessionJsonConverter.DefaultConverter, value, format);
        public static string ToJson(this Session value) => TcHmiJsonSerializer.Serialize(SessionJsonConverter.DefaultConverter, value);
        public static Session FromJson(string value) => TcHmiJsonSerializer.Deserialize(SessionJsonConverter.DefaultConverter, value);
    }
}
