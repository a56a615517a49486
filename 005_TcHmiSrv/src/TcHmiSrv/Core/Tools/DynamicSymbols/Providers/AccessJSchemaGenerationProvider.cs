/*
 * Binds the Access type to the server schema provider base and supplies "access" as its
 * Definition; it adds no other behavior.
 */
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
  sealed internal class AccessJSchemaGenerationProvider : ServerJSchemaGenerationProvider<Access, AccessJSchemaGenerationProvider>
  {
    // Protected
    protected override string Definition => @"access";

    // Constructor
    public AccessJSchemaGenerationProvider()
    {
    }
  }
}
