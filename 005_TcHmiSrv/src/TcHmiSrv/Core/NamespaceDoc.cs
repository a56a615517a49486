/*
 * Declares an empty internal class with no members in this namespace.
 */
using System.Collections.Concurrent;

namespace TcHmiSrv.Core
{
    internal class NamespaceDoc
    {

    }
}
