namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Not to be initialized.
    /// </summary>
    internal class NamespaceDoc
    {
        /// <summary>
        /// Exists only to carry namespace documentation.
        /// </summary>
        public NamespaceDoc()
        {
            // intentionally
        }
    }
}
