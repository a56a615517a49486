/*
 * Declares an empty internal class with only a public constructor.
 */
namespace TcHmiSrv.Core.Listeners
{
	internal class NamespaceDoc
	{
		public NamespaceDoc() : base()
		{
		}
	}
}
