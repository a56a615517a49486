// ReSharper disable once CheckNamespace

namespace Internals.Json.System.Converters
{
    /// <summary>
    /// Supplies a fresh TRead from its parameterless constructor as the target that fill-mode Read
    /// populates, so each read starts from a new instance.
    /// </summary>
    internal abstract class ConstrainedDirectJsonConverter<TRead, TWrite> : DirectJsonConverter<TRead, TWrite> where TRead : TWrite, new()
    {
        protected ConstrainedDirectJsonConverter(JsonType jsonType) : base(jsonType)
        {
        }

        protected sealed override TRead ExistingValue => new TRead();
    }

    /// <summary>
    /// The same as above for converters whose read and write types are one type T.
    /// </summary>
    internal abstract class ConstrainedDirectJsonConverter<T> : DirectJsonConverter<T> where T : new()
    {
        protected ConstrainedDirectJsonConverter(JsonType jsonType) : base(jsonType)
        {
        }

        protected sealed override T ExistingValue => new T();
    }
}
