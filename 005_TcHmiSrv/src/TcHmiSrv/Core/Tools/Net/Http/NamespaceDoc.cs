namespace TcHmiSrv.Core.Tools.Net.Http
{
	/// <summary>The namespace provides types that are needed to handle HTTP-specific requests and responses.</summary>
	internal class NamespaceDoc { }
}
