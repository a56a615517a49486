/*
 * Binds AlarmConfirmationState to the server schema provider base. The only thing it adds is the
 * Definition name "confirmationState", which the base receives through the override.
 */
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
  sealed internal class AlarmConfirmationStateJSchemaGenerationProvider : ServerJSchemaGenerationProvider<AlarmConfirmationState, AlarmConfirmationStateJSchemaGenerationProvider>
  {
    // Protected
    protected override string Definition => @"confirmationState";

    // Constructor
    public AlarmConfirmationStateJSchemaGenerationProvider()
    {
    }
  }
}
