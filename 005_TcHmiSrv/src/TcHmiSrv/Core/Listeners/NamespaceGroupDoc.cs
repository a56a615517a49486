/*
 * Declares an empty internal class with only a public constructor.
 */
namespace TcHmiSrv.Core.Listeners
{
	internal class NamespaceGroupDoc
	{
		public NamespaceGroupDoc() : base()
		{
		}
	}
}
