/*
 * Collection converter whose elements are read by a DirectJsonConverter<T>, given either directly
 * or through an ISlow wrapper that supplies it.
 */
using Internals.Synchronization;

namespace Internals.Json.Newtonsoft.Converters.Collections
{
    internal class DirectCollectionJsonConverter<T> : AdvancedDirectCollectionJsonConverter<T, DirectJsonConverter<T>>
    {
        protected DirectCollectionJsonConverter(DirectJsonConverter<T> converter) : base(converter)
        {
        }

        protected DirectCollectionJsonConverter(ISlow<DirectJsonConverter<T>> slowConverter) : base(slowConverter)
        {
        }
    }
}
