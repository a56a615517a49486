/*
 * Supplies ExistingValue for converters whose target type has a parameterless constructor. Each
 * access builds a new instance, which the base Read then fills property by property, in both the
 * two-type and the single-type form.
 */
using System.Text.Json;
using JetBrains.Annotations;

namespace Internals.Json.System.Converters
{
    /// <summary>
    /// TRead must derive from TWrite, so any value that was read can be handed back for writing.
    /// </summary>
    internal abstract class ConstrainedDirectJsonConverter<TRead, TWrite> : DirectJsonConverter<TRead, TWrite>
        where TRead : TWrite, new()
    {
        #region Constructors

        protected ConstrainedDirectJsonConverter(JsonType jsonType) : base(jsonType) {}

        #endregion
        #region Properties

        [CanBeNull]
        protected sealed override TRead ExistingValue => new TRead();

        #endregion
    }

    internal abstract class ConstrainedDirectJsonConverter<T> : DirectJsonConverter<T>
        where T : new()
    {
        #region Constructors

        protected ConstrainedDirectJsonConverter(JsonType jsonType) : base(jsonType) {}

        #endregion
        #region Properties

        protected sealed override T? ExistingValue => new T();

        #endregion
    }
}
