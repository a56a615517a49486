/*
 * Declares an empty class with no members in the Handlers namespace.
 */
using System.Runtime.CompilerServices;

namespace TcHmiSrv.Core.Tools.Resolving.Handlers
{
    class NamespaceDoc
    {
    }
}
