/*
 * Abstract DirectJsonCreator that also publishes a static Slow<DirectJsonConverter<T>> whose
 * factory builds a TConverter with its parameterless constructor.
 */
namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
    using System.Collections.Generic;
    using Internals.Json;
    using Internals.Json.Newtonsoft.Converters;
    using Internals.Synchronization;

    internal abstract class SlowDirectJsonCreator<T, TConverter> : DirectJsonCreator<T> where TConverter : DirectJsonConverter<T>, new()
    {
        #region Properties

        /// <summary>
        /// Static per closed generic type, so each T and TConverter pair gets its own Slow
        /// instance. CreateConverter is handed to it as the factory.
        /// </summary>
        public static Slow<DirectJsonConverter<T>> SlowConverter { get; } = new Slow<DirectJsonConverter<T>>(CreateConverter);

        #endregion

        #region Constructors

        public SlowDirectJsonCreator(JsonType jsonType, IEqualityComparer<T> comparer) : base(jsonType, comparer)
        {
        }

        public SlowDirectJsonCreator(JsonType jsonType) : base(jsonType)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new TConverter upcast to DirectJsonConverter&lt;T&gt;; the new() constraint
        /// guarantees the parameterless constructor exists.
        /// </summary>
        private static DirectJsonConverter<T> CreateConverter()
        {
            return new TConverter();
        }

        #endregion
    }
}
