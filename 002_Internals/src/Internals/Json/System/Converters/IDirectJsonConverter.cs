/*
 * The same untyped contract for System.Text.Json. The reader is passed by ref because
 * Utf8JsonReader is a struct whose position advances as it reads.
 */
using System.Text.Json;

namespace Internals.Json.System.Converters
{
    internal interface IDirectJsonConverter
    {
        #region Methods

        object ReadJson(ref Utf8JsonReader reader, JsonSerializerOptions options);

        void WriteJson(Utf8JsonWriter writer, object value, JsonSerializerOptions options);

        #endregion
    }
}
