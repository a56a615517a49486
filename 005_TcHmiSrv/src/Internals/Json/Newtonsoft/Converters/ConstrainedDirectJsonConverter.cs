/*
 * Supplies a newly constructed T as the existing value each time it is requested; the sealed
 * override stops derived converters from replacing it.
 */
using Newtonsoft.Json;

namespace Internals.Json.Newtonsoft.Converters
{
    internal abstract class ConstrainedDirectJsonConverter<T> : DirectJsonConverter<T>
        where T : new()
    {
        protected ConstrainedDirectJsonConverter(JsonType jsonType)
                   : base(jsonType)
        { }

        protected sealed override T ExistingValue
        {
            get
            {
                return new T();
            }
        }
    }
}
