/*
 * Dictionary converter whose values are read by a DirectJsonConverter<T>. The constructor only
 * passes that converter to the base class.
 */
using Internals.Synchronization;
using JetBrains.Annotations;

namespace Internals.Json.System.Converters.Collections;

internal class DirectDictionaryJsonConverter<T> : AdvancedDirectDictionaryJsonConverter<T, DirectJsonConverter<T>>
{
    [NullCheck]
    protected DirectDictionaryJsonConverter([ItemNotNull] DirectJsonConverter<T> converter) : base(converter)
    {
    }
}
