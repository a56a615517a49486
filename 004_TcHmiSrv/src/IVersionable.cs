/*
 * Exposes a version number and is hidden from editor completion lists.
 */
namespace TcHmiSrv
{
	[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
	public interface IVersionable
	{
		uint Version { get; }
	}
}
