/*
 * Builds the JSON schema for a Session as a closed object with five required keys. id, user and
 * locale take the generator's string schema and socketId takes its uint schema. endpointInfo is
 * generated through the same generator, so its schema comes from whatever provider that generator
 * holds for EndpointInfo. Context embeds this schema under its session key.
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
    internal sealed class SessionJSchemaGenerationProvider : TypeJSchemaGenerationProvider<Session, SessionJSchemaGenerationProvider>
    {
        #region Constants

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameId = "id";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameUser = "user";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameLocale = "locale";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSocketId = "socketId";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameEndpointInfo = "endpointInfo";

        #endregion


        #region Methods

        /// <summary>
        /// objectType is not read because the layout is fixed. Additional properties are rejected,
        /// so a Session with any extra key fails validation.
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

            // All five keys are passed the required collection, so leaving out any of them, for
            // example locale, fails validation.
            AddProperty(properties, PropertyNameId, generator.Generate(typeof(string      )), required);
            AddProperty(properties, PropertyNameUser, generator.Generate(typeof(string      )), required);
            AddProperty(properties, PropertyNameLocale, generator.Generate(typeof(string      )), required);
            AddProperty(properties, PropertyNameSocketId, generator.Generate(typeof(uint        )), required);
            AddProperty(properties, PropertyNameEndpointInfo, generator.Generate(typeof(EndpointInfo  )), required);

            return result;
        }

        #endregion
    }
}
