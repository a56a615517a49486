/*
 * Typed read for System.Text.Json, taking the reader by ref so the caller sees its advanced
 * position.
 */
using System.Text.Json;

namespace Internals.Json.System.Converters
{
    internal interface IDirectJsonConverterReader<out TRead>
    {
        #region Methods

        TRead ReadJsonGeneric(ref Utf8JsonReader reader, JsonSerializerOptions options);

        #endregion
    }
}
