/*
 * Untyped read and write contract for a converter that works on Newtonsoft.Json's reader, writer
 * and serializer.
 */
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters
{
    internal interface IDirectJsonConverter
    {
        #region Methods

        object ReadJson(JsonReader reader, JsonSerializer serializer);

        void WriteJson(JsonWriter writer, object value, JsonSerializer serializer);

        #endregion
    }
}
