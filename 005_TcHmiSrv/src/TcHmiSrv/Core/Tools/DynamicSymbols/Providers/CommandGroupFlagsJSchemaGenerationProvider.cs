/*
 * Binds CommandGroupFlags to the custom enum schema provider base and adds no behavior of its own.
 */
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
  sealed internal class CommandGroupFlagsJSchemaGenerationProvider : CustomEnumJSchemaGenerationProvider<CommandGroupFlags>
  {
    // Constructor
    public CommandGroupFlagsJSchemaGenerationProvider()
    {
    }
  }
}
