/*
 * Typed read contract. Because TRead is covariant, a reader of a derived type can stand in for a
 * reader of its base type.
 */
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters
{
    internal interface IDirectJsonConverterReader<out TRead>
    {
        #region Methods

        TRead ReadJsonGeneric(JsonReader reader, JsonSerializer serializer);

        #endregion
    }
}
