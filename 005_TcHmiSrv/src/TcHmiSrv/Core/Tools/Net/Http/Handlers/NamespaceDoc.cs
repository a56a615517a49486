namespace TcHmiSrv.Core.Tools.Net.Http.Handlers
{
    /// <summary>
    /// The <see cref="Handlers"/> namespace provides built-in types that represent an HTTP request message handler that transfers an extension server sent HTTP request in any encoding.
    /// </summary>
    internal class NamespaceDoc
    {
        // Do nothing.
    }
}
