/*
 * Dictionary converter whose values are read by a DirectJsonConverter<T> given at construction.
 */
namespace Internals.Json.Newtonsoft.Converters.Collections
{
    internal class DirectDictionaryJsonConverter<T> : AdvancedDirectDictionaryJsonConverter<T, DirectJsonConverter<T>>
    {
        protected DirectDictionaryJsonConverter(DirectJsonConverter<T> converter) : base(converter)
        {
        }
    }
}
