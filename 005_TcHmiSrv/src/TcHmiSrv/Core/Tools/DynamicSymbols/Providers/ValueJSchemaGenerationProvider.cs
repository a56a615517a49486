/*
 * Gives Value an empty schema, which accepts any JSON. Command's readValue, writeValue,
 * symbolOptions and paging keys are therefore unconstrained.
 */
using System;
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
    internal sealed class ValueJSchemaGenerationProvider : TypeJSchemaGenerationProvider<Value, ValueJSchemaGenerationProvider>
    {
        /// <summary>
        /// A new empty JSchema with no type or keywords, so every JSON value validates against it.
        /// </summary>
        protected override JSchema GenerateSchema(Type objectType, JSchemaGenerator generator) => new JSchema();
    }
}
