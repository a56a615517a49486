/*
 * Schema for the InternalCommandOption enum, which Command's required flags key uses: the generic
 * base produces an integer enum of its values.
 */
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Type by design accessible.")]

    internal sealed class InternalCommandOptionJSchemaGenerationProvider : CustomEnumJSchemaGenerationProvider<InternalCommandOption>
    {
    }
}
