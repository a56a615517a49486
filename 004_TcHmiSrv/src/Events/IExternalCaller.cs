/*
 * Declares a callback that takes a value of T with event arguments; T is contravariant.
 */
namespace TcHmiSrv.Events
{
	[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
	public interface IExternalCaller< in T >
	{
		void ExternalCall( T value, System.EventArgs e );
	};
}
