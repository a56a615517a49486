/*
 * Empty internal class in this namespace that declares no members.
 */
namespace TcHmiSrv.Core.Collections
{
    internal class NamespaceDoc
    {
    }
}
