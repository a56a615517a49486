/*
 * Schema for the RequestType enum, which Context uses: the generic base accepts only that type and
 * produces an integer enum of its values.
 */
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Type by design accessible.")]

    internal sealed class RequestTypeJSchemaGenerationProvider : CustomEnumJSchemaGenerationProvider<RequestType>
    {
    }
}
