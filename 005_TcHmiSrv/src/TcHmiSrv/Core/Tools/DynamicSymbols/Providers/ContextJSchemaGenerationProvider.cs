/*
 * Builds the JSON schema for a request Context as a closed object with five keys, all of them
 * required. Session and RequestType are generated through the same generator, so their schemas
 * come from whatever providers it holds. The hash and subscriptionId keys take the generator's
 * uint schema, and domain takes its string schema. Any key outside these five fails validation.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Type by design accessible.")]
    internal sealed class ContextJSchemaGenerationProvider : TypeJSchemaGenerationProvider<Context, ContextJSchemaGenerationProvider>
    {
        #region Constants

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSession = "session";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameRequestType = "requestType";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameHash = "hash";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSubscriptionId = "subscriptionId";

        #endregion


        #region Methods

        /// <summary>
        /// objectType is not read because the layout is fixed. A new top-level schema is built on
        /// each call.
        /// </summary>
        protected override JSchema GenerateSchema(Type objectType, JSchemaGenerator generator)
        {
            var result = new JSchema
            {
                Type = JSchemaType.Object,
                AllowAdditionalProperties = false
            };

            var properties = result.Properties;
            var required = result.Required;

            // Every key is passed the required collection, so a Context without, for example,
            // subscriptionId is rejected.
            AddProperty(properties, PropertyNameSession, generator.Generate(typeof(Session    )), required);
            AddProperty(properties, PropertyNameRequestType, generator.Generate(typeof(RequestType)), required);
            AddProperty(properties, PropertyNameDomain, generator.Generate(typeof(string     )), required);
            AddProperty(properties, PropertyNameHash, generator.Generate(typeof(uint         )), required);
            AddProperty(properties, PropertyNameSubscriptionId, generator.Generate(typeof(uint         )), required);

            return result;
        }

        #endregion
    }
}
