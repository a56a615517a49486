/*
 * Builds the JSON schema for a Command as a closed object with eighteen named properties.
 * GenerateSchema gets each property's schema from the generator it was handed, so nested types
 * such as CommandOption, ErrorValue, Value and InternalCommandOption go through whatever providers
 * that generator holds. Ten of the keys are added to the required list and the other eight stay
 * optional. The key names are kept as constants so each JSON key is spelled in one place.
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
    internal sealed class CommandJSchemaGenerationProvider : TypeJSchemaGenerationProvider<Command, CommandJSchemaGenerationProvider>
    {
        #region Constants

        /// <summary>
        /// These are JSON key constants, each used once in GenerateSchema. DebuggerBrowsable Never
        /// keeps them out of debugger views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameName = "name";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameMapping = "mapping";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameDomain = "domain";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameOptions = "options";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameResult = "result";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameExtensionResult = "extensionResult";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameResultString = "resultString";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameReadValue = "readValue";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameWriteValue = "writeValue";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSymbolOptions = "symbolOptions";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNamePaging = "paging";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameCustomerData = "customerData";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameProcessedStart = "processedStart";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameProcessedEnd = "processedEnd";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNamePath = "path";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameSymbolName = "symbolName";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameFlags = "flags";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameHash = "hash";

        #endregion


        #region Methods

        /// <summary>
        /// Builds the Command schema. objectType is never read because the layout is fixed, and
        /// each call returns a newly created top-level JSchema.
        /// </summary>
        protected override JSchema GenerateSchema(Type objectType, JSchemaGenerator generator)
        {
            // Additional properties are turned off, so a Command document with any key other than
            // the eighteen below fails validation, for example a stray "id" key.
            var result = new JSchema
            {
                Type = JSchemaType.Object,
                AllowAdditionalProperties = false
            };

            // Both collections belong to result, so AddProperty writes straight into the returned
            // schema. Passing required makes a key mandatory and passing null leaves it optional,
            // which the comment on processedStart relies on.
            var properties = result.Properties;
            var required = result.Required;

            // name, mapping and domain are required and take the generator's string schema.
            AddProperty(properties, PropertyNameName, generator.Generate(typeof(string    )), required);
            AddProperty(properties, PropertyNameMapping, generator.Generate(typeof(string    )), required);
            AddProperty(properties, PropertyNameDomain, generator.Generate(typeof(string    )), required);
            // options and result use the schemas the generator yields for CommandOption and
            // ErrorValue, and extensionResult uses the one for uint. All three are required.
            AddProperty(properties, PropertyNameOptions, generator.Generate(typeof(CommandOption  )), required);
            AddProperty(properties, PropertyNameResult, generator.Generate(typeof(ErrorValue   )), required);
            AddProperty(properties, PropertyNameExtensionResult, generator.Generate(typeof(uint        )), required);
            AddProperty(properties, PropertyNameResultString, generator.Generate(typeof(string    )), required);
            // The four Value-typed keys and customerData are optional, so a command can leave out
            // its read, write, symbol-option and paging payloads entirely.
            AddProperty(properties, PropertyNameReadValue, generator.Generate(typeof(Value       )), null);
            AddProperty(properties, PropertyNameWriteValue, generator.Generate(typeof(Value       )), null);
            AddProperty(properties, PropertyNameSymbolOptions, generator.Generate(typeof(Value       )), null);
            AddProperty(properties, PropertyNamePaging, generator.Generate(typeof(Value       )), null);
            AddProperty(properties, PropertyNameCustomerData, generator.Generate(typeof(string    )), null);
            // Both processedStart and processedEnd are optional here.
            AddProperty(properties, PropertyNameProcessedStart, generator.Generate(typeof(DateTime    )), null);
            AddProperty(properties, PropertyNameProcessedEnd, generator.Generate(typeof(DateTime    )), null);
            // path, symbolName and flags are required even though they come after the optional
            // block. Only the last argument decides whether a key is mandatory, not where the call
            // sits.
            AddProperty(properties, PropertyNamePath, generator.Generate(typeof(string    )), required);
            AddProperty(properties, PropertyNameSymbolName, generator.Generate(typeof(string    )), required);
            AddProperty(properties, PropertyNameFlags, generator.Generate(typeof(InternalCommandOption)), required);
            // hash is optional, so a command with every required key but no hash still validates.
            AddProperty(properties, PropertyNameHash, generator.Generate(typeof(uint        )), null);

            return result;
        }

        #endregion
    }
}
