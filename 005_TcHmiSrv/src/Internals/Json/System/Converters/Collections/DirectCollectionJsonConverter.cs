/*
 * Collection converter whose elements are handled by a DirectJsonConverter<T>, supplied either
 * directly or through an ISlow wrapper. Both constructors only pass that choice to the base class.
 */
using Internals.Synchronization;
using JetBrains.Annotations;
using System.Linq.Expressions;
using System.Text.Json;

namespace Internals.Json.System.Converters.Collections;

internal class DirectCollectionJsonConverter<T> : AdvancedDirectCollectionJsonConverter<T, DirectJsonConverter<T>>
{
    [NullCheck]
    protected DirectCollectionJsonConverter(DirectJsonConverter<T> converter) : base(converter)
    {
    }

    protected DirectCollectionJsonConverter(ISlow<DirectJsonConverter<T>> slowConverter) : base(slowConverter)
    {
    }
}
