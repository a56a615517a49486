/*
 * Declares an empty internal class in the management namespace.
 */
namespace TcHmiSrv.Core.Tools.Management;

internal class NamespaceDoc { }
