/*
 * Narrows the base provider to the single exact type T, with definition creation switched on. It
 * also gives subclasses a helper that adds a named property schema and can mark that property as
 * required.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System.Collections.Generic;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal abstract class TypeJSchemaGenerationProvider<T, TProvider> : TypeJSchemaGenerationProvider<TProvider>
        where TProvider : new()
    {
        protected TypeJSchemaGenerationProvider()
            : base(true) { }

        protected static void AddProperty(IDictionary<string, JSchema?> properties, string key, JSchema? schema, IList<string>? required = null)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(properties, nameof(properties));
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(key, nameof(key));
            ArgumentNullExceptionExtensions.ThrowIfNull(schema, nameof(schema));

            // IDictionary.Add rejects a key that is already present, so each property name can be
            // added once. The name is appended to required only after the add succeeds.
            properties.Add(key, schema);

            if (required != null)
                required.Add(key);
        }

        /// <summary>
        /// This is an exact type match, so types derived from T are not handled by this provider.
        /// </summary>
        public override sealed bool CanGenerateSchema(System.Type objectType)
            => objectType == typeof(T);
    }
}
