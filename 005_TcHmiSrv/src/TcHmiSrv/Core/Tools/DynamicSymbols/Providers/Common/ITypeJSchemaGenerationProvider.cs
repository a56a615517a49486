/*
 * Internal contract with one check of whether a schema can be generated for a Type.
 */
using System;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal interface ITypeJSchemaGenerationProvider
    {
        // MARK: Methods
        bool CanGenerateSchema(Type objectType);
    }
}
