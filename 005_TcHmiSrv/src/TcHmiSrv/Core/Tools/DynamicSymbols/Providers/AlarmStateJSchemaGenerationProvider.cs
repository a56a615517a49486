/*
 * Binds AlarmState to the server schema provider base. It supplies "alarmState" as its Definition
 * and adds no other behavior.
 */
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
  sealed internal class AlarmStateJSchemaGenerationProvider : ServerJSchemaGenerationProvider<AlarmState, AlarmStateJSchemaGenerationProvider>
  {
    // Protected
    protected override string Definition => @"alarmState";

    // Constructor
    public AlarmStateJSchemaGenerationProvider()
    {
    }
  }
}
