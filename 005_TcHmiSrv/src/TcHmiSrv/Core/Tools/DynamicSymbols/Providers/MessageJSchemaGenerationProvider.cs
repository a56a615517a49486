/*
 * Binds Message to the ServerJSchemaGenerationProvider base and supplies "message" as its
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
    internal sealed class MessageJSchemaGenerationProvider : ServerJSchemaGenerationProvider<Message, MessageJSchemaGenerationProvider>
    {
        protected override string Definition => "message";
    }
}
