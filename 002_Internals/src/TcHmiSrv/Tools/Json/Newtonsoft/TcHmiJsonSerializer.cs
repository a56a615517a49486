/*
 * JsonSerializer subclass exposing default settings; each DefaultSettings read builds a new
 * instance that normalizes DateTime values to UTC and writes properties even when they hold
 * default values.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace TcHmiSrv.Tools.Json.Newtonsoft
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "Generated code." )]
    [EditorBrowsable( EditorBrowsableState.Never )]
    public class TcHmiJsonSerializer : JsonSerializer
    {
        public const int DefaultCapacity = 256;

        public static JsonSerializerSettings DefaultSettings => new()
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            DefaultValueHandling = DefaultValueHandling.Include
        };
    }
}
