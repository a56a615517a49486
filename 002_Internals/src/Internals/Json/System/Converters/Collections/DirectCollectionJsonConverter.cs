/*
 * Fixes the element converter type to DirectJsonConverter<T>, taking the converter either as an
 * instance or wrapped in ISlow and passing it to the base.
 */
namespace Internals.Json.System.Converters.Collections;

internal class DirectCollectionJsonConverter<T> : AdvancedDirectCollectionJsonConverter<T, DirectJsonConverter<T>>
{
    protected DirectCollectionJsonConverter(DirectJsonConverter<T> converter)
        : base(converter)
    {
    }

    protected DirectCollectionJsonConverter(Internals.Synchronization.ISlow<DirectJsonConverter<T>> slowConverter)
        : base(slowConverter)
    {
    }
}
