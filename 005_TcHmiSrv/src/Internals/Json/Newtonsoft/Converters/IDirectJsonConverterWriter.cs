/*
 * Writes a TWrite value through a Newtonsoft.Json writer; contravariant TWrite lets a base-type
 * writer serve subtypes.
 */
namespace Internals.Json.Newtonsoft.Converters
{
    using global::Newtonsoft.Json;

    internal interface IDirectJsonConverterWriter<in TWrite>
    {
        #region Methods

        void WriteJson(JsonWriter writer, TWrite value, JsonSerializer serializer);

        #endregion
    }
}
