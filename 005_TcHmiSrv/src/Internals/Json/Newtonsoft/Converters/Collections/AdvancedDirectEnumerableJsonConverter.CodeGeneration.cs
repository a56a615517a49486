/*
 * Adds the property-name set and the Add hook to the enumerable converter. It also declares a form
 * whose read and write collection types are the same, and collection and dictionary converters
 * whose elements use DirectJsonConverter<T>. The constructors only forward to the base class,
 * passing either a ready element converter or an ISlow wrapper.
 */
using System.Collections.Generic;
using Internals.Json.Newtonsoft.Converters.Collections;
using Internals.Synchronization;
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters.Collections
{
    internal abstract partial class AdvancedDirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection, TConverter>
        where TReadCollection : TWriteCollection
        where TConverter : IDirectJsonConverterReader<T>
    {
        /// <summary>
        /// Sealed, so derived converters cannot supply their own set; as a get-only property it can
        /// be assigned only in this class.
        /// </summary>
        protected sealed override HashSet<string> PropertyNames { get; }

        /// <summary>
        /// Receives each converted element with the property name it was read under. The collection
        /// is passed by ref so an implementation can replace the instance.
        /// </summary>
        protected abstract void Add(ref TReadCollection collection, string key, T value);
    }

    /// <summary>
    /// Uses one type for reading and writing, which meets the TReadCollection : TWriteCollection
    /// constraint trivially.
    /// </summary>
    internal abstract class AdvancedDirectEnumerableJsonConverter<T, TCollection, TConverter> : AdvancedDirectEnumerableJsonConverter<T, TCollection, TCollection, TConverter>
        where TConverter : IDirectJsonConverterReader<T>
    {
        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, ISlow<TConverter> slowConverter)
            : base(jsonType, slowConverter)
        {
        }

        protected AdvancedDirectEnumerableJsonConverter(JsonType jsonType, TConverter converter)
            : base(jsonType, converter)
        {
        }
    }

    internal class DirectCollectionJsonConverter<T> : AdvancedDirectCollectionJsonConverter<T, DirectJsonConverter<T>>
    {
        protected DirectCollectionJsonConverter(DirectJsonConverter<T> converter)
            : base(converter)
        {
        }

        protected DirectCollectionJsonConverter(ISlow<DirectJsonConverter<T>> slowConverter)
            : base(slowConverter)
        {
        }
    }

    internal class DirectDictionaryJsonConverter<T> : AdvancedDirectDictionaryJsonConverter<T, DirectJsonConverter<T>>
    {
        protected DirectDictionaryJsonConverter(DirectJsonConverter<T> converter)
            : base(converter)
        {
        }
    }
}
