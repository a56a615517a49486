/*
 * Declares one method that maps a Type to a string reference for JSON schema generation.
 */
namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    using System;

    internal interface IDefaultJSchemaGenerationProvider
    {
        #region Methods

        string GenerateReference(Type objectType);

        #endregion
    }
}
