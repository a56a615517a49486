/*
 * Empty internal class without members; no code runs in it.
 */
namespace TcHmiSrv.Core.Tools.Json
{
    internal class NamespaceGroupDoc
    {
    }
}
