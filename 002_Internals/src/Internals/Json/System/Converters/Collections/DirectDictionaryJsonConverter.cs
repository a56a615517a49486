/*
 * String-keyed dictionary converter whose elements use a DirectJsonConverter<T>, given as a ready
 * instance.
 */
namespace Internals.Json.System.Converters.Collections;

internal class DirectDictionaryJsonConverter<T>
    : AdvancedDirectDictionaryJsonConverter<T, DirectJsonConverter<T>>
{
    protected DirectDictionaryJsonConverter(DirectJsonConverter<T> converter)
        : base(converter)
    {
    }
}
