/*
 * Binds Event to the ServerJSchemaGenerationProvider base and supplies "event" as its Definition;
 * all remaining schema work happens in that base.
 */
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Type by design accessible.")]
    internal sealed class EventJSchemaGenerationProvider : ServerJSchemaGenerationProvider<Event, EventJSchemaGenerationProvider>
    {
        protected override string Definition => "event";
    }
}
