/*
 * Binds EventType to the ServerJSchemaGenerationProvider base and supplies "eventType" as its
 * Definition; all remaining schema work happens in that base.
 */
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Type by design accessible.")]
    internal sealed class EventTypeJSchemaGenerationProvider : ServerJSchemaGenerationProvider<EventType, EventTypeJSchemaGenerationProvider>
    {
        protected override string Definition => "eventType";
    }
}
