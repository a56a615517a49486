/*
 * Declares a typed read that returns TRead instead of object.
 */
#nullable enable

using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters
{
    internal interface IDirectJsonConverterReader<out TRead>
    {
        TRead ReadJsonGeneric(JsonReader reader, JsonSerializer serializer);
    }
}
