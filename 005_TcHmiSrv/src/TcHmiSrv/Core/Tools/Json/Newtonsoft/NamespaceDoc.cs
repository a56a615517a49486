/*
 * Empty internal class with no members; it carries no behavior.
 */
namespace TcHmiSrv.Core.Tools.Json.Newtonsoft
{
    internal class NamespaceDoc
    {
    }
}
