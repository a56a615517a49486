/*
 * Writes a TWrite value to a System.Text.Json Utf8JsonWriter with the given options; TWrite is
 * contravariant.
 */
namespace Internals.Json.System.Converters
{
    using global::System.Text.Json;

    internal interface IDirectJsonConverterWriter<in TWrite>
    {
        #region Methods

        void WriteJson(Utf8JsonWriter writer, TWrite value, JsonSerializerOptions options);

        #endregion
    }
}
