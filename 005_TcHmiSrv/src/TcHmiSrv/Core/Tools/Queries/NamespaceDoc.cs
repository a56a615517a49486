namespace TcHmiSrv.Core.Tools.Queries
{
    /// <summary />
    /// <remarks>
    /// <para>
    /// This namespace provides tools to filter TwinCAT HMI StandaloneServer data.
    /// </para>
    /// </remarks>
    [System.Runtime.CompilerServices.CompilerGenerated]
    class NamespaceDoc
    {
    }
}
