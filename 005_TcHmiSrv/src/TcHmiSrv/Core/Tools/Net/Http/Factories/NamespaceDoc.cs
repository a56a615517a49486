namespace TcHmiSrv.Core.Tools.Net.Http.Factories
{
    /// <summary>
    /// The <see cref="Factories"/> namespace provides built-in types that generate HTTP response messages.
    /// </summary>
    internal class NamespaceDoc
    {
        // Do nothing.
    }
}
