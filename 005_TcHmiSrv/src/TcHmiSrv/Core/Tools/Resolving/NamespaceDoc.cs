namespace TcHmiSrv.Core.Tools.Resolving
{
    /// <summary>
    /// Helper Class for Autodoc.
    /// </summary>
    internal class NamespaceDoc
    {
        /// <summary>
        /// Empty Conbstructor for Class NamespaceDoc.
        /// </summary>
        public NamespaceDoc()
        {
        }
    }
}
