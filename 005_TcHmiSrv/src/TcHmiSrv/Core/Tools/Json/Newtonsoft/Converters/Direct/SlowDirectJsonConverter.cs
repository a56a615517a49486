/*
 * Gives each TConverter two shared instances per closed generic type. SlowConverter is a Slow
 * wrapper around CreateConverter that hands out its instance through Value, and Converter is built
 * during static initialization. They are separate objects; DirectValueJsonConverter uses the Slow
 * ones for its default alarm, event and message converters.
 */
using System;
using TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters;

namespace TcHmiSrv.Core.Tools.Json.Newtonsoft.Converters.Direct
{
    internal abstract class SlowDirectJsonConverter<T, TConverter> : Internals.Json.Newtonsoft.Converters.DirectJsonConverter<T>
        where TConverter : Internals.Json.Newtonsoft.Converters.DirectJsonConverter<T>, new()
    {
        protected SlowDirectJsonConverter(Internals.Json.JsonType jsonType)
            : base(jsonType)
        {
        }

        private static Internals.Json.Newtonsoft.Converters.DirectJsonConverter<T> CreateConverter()
            => new TConverter();

        public static Internals.Synchronization.Slow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<T>> SlowConverter { get; } = new Internals.Synchronization.Slow<Internals.Json.Newtonsoft.Converters.DirectJsonConverter<T>>(CreateConverter);

        public static Internals.Json.Newtonsoft.Converters.DirectJsonConverter<T> Converter { get; } = CreateConverter();
    }
}
