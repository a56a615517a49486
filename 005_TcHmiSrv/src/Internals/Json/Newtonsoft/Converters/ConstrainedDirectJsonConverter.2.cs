/*
 * A DirectJsonConverter base whose read type must have a public parameterless constructor, so the
 * existing value it supplies can be built on demand.
 */
namespace Internals.Json.Newtonsoft.Converters
{
    using global::System.Collections.Generic;

    internal abstract class ConstrainedDirectJsonConverter<TRead, TWrite> : DirectJsonConverter<TRead, TWrite> where TRead : TWrite, new()
    {
        #region Properties

        /// <summary>
        /// Sealed so derived converters can't replace it; each get builds a fresh TRead rather than
        /// returning a shared instance.
        /// </summary>
        protected sealed override TRead ExistingValue => new TRead();

        #endregion

        #region Constructors

        protected ConstrainedDirectJsonConverter(JsonType jsonType, IEqualityComparer<TRead> comparer) : base(jsonType, comparer, false)
        {
        }

        /// <summary>
        /// Uses the default equality comparer for TRead.
        /// </summary>
        protected ConstrainedDirectJsonConverter(JsonType jsonType) : base(jsonType, EqualityComparer<TRead>.Default)
        {
        }

        #endregion
    }
}
