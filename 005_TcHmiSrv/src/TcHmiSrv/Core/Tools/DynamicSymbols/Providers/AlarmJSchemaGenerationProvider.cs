/*
 * Binds the Alarm type to the server schema provider base and supplies "alarm" as its Definition;
 * it adds nothing else.
 */
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
  sealed internal class AlarmJSchemaGenerationProvider : ServerJSchemaGenerationProvider<Alarm, AlarmJSchemaGenerationProvider>
  {
    // Protected
    protected override string Definition => @"alarm";

    // Constructor
    public AlarmJSchemaGenerationProvider()
    {
    }
  }
}
