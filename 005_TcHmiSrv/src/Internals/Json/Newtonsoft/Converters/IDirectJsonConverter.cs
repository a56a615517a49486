/*
 * Declares untyped Json reading and writing over a Newtonsoft reader, writer and serializer.
 */
#nullable enable

using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters
{
    internal interface IDirectJsonConverter
    {
        object? ReadJson(JsonReader reader, JsonSerializer serializer);

        void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer);
    }
}
