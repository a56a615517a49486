/*
 * Two abstract bases that fix the element converter of AdvancedDirectEnumerableJsonConverter to
 * DirectJsonConverter<T>. Each constructor passes a JSON type and either an
 * ISlow<DirectJsonConverter<T>> or a ready converter straight to the base.
 */
namespace Internals.Json.Newtonsoft.Converters.Collections
{
    using Internals.Synchronization;

    /// <summary>
    /// Read and write collection types may differ; the constraint requires every read collection to
    /// be usable as a write collection.
    /// </summary>
    internal abstract class DirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection>
    : AdvancedDirectEnumerableJsonConverter<T, TReadCollection, TWriteCollection, DirectJsonConverter<T>>
    where TReadCollection : TWriteCollection
    {
        #region Constructors

        /// <summary>
        /// Both constructors only forward to the base and keep no state of their own.
        /// </summary>
        protected DirectEnumerableJsonConverter(JsonType jsonType, ISlow<DirectJsonConverter<T>> slowConverter) : base(jsonType, slowConverter)
        {
        }

        protected DirectEnumerableJsonConverter(JsonType jsonType, DirectJsonConverter<T> converter) : base(jsonType, converter)
        {
        }

        #endregion
    }

    /// <summary>
    /// Shorthand for the case where the same collection type is both read and written.
    /// </summary>
    internal abstract class DirectEnumerableJsonConverter<T, TCollection>
    : AdvancedDirectEnumerableJsonConverter<T, TCollection, TCollection, DirectJsonConverter<T>>
    {
        #region Constructors

        protected DirectEnumerableJsonConverter(JsonType jsonType, ISlow<DirectJsonConverter<T>> slowConverter) : base(jsonType, slowConverter)
        {
        }

        protected DirectEnumerableJsonConverter(JsonType jsonType, DirectJsonConverter<T> converter) : base(jsonType, converter)
        {
        }

        #endregion
    }
}
