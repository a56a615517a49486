/*
 * Schema for the ErrorValue enum: the generic base accepts only that type and produces an integer
 * enum of its values with a default.
 */
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Type by design accessible.")]

    internal sealed class ErrorValueJSchemaGenerationProvider : CustomEnumJSchemaGenerationProvider<ErrorValue>
    {
    }
}
