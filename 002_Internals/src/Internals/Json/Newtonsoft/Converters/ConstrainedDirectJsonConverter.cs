/*
 * Supplies ExistingValue as a new T from its parameterless constructor on every access, for
 * converters whose target type has one.
 */
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters
{
    internal abstract class ConstrainedDirectJsonConverter<T> : DirectJsonConverter<T>
        where T : new()
    {
        protected ConstrainedDirectJsonConverter(JsonType jsonType) : base(jsonType)
        {
        }

        protected sealed override T ExistingValue => new T();
    }
}
