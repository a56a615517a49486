/*
 * Empty internal class in this namespace that declares no members.
 */
namespace TcHmiSrv.Core.Tools.Json.Extensions
{
    internal class NamespaceDoc
    {
    }
}
