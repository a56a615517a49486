/*
 * Declares an empty internal class in the compression namespace.
 */
namespace TcHmiSrv.Core.Tools.Net.Http.Compression;

internal class NamespaceDoc { }
