/*
 * Empty internal class in this namespace that declares no members.
 */
namespace TcHmiSrv.Core.Duplication
{
    internal class NamespaceDoc
    {
    }
}
