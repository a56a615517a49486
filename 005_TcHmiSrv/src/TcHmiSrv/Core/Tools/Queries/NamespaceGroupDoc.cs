namespace TcHmiSrv.Core.Tools.Queries
{
    /// <summary />
    /// <remarks>
    /// <para>
    /// This namespace provides the possibility to construct and apply filters on a <see cref="Value"/> using <see cref="CreateFilter.CreateFromFilter(Value)"/>.
    /// </para>
    /// </remarks>
    [System.Runtime.CompilerServices.CompilerGenerated]
    class NamespaceGroupDoc
    {
    }
}
