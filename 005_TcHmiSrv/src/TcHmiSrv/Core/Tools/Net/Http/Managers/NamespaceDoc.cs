namespace TcHmiSrv.Core.Tools.Net.Http.Managers
{
    /// <summary>
    /// The <see cref="Managers"/> namespace provides types that associate HTTP handlers with HTTP entity bodies.
    /// </summary>
    internal class NamespaceDoc
    {
        // Do nothing.
    }
}
