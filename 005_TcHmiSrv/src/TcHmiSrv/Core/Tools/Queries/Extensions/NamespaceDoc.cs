namespace TcHmiSrv.Core.Tools.Queries.Extensions
{
    /// <summary>
    ///     Provides extension methods to filter and order collections of values.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
