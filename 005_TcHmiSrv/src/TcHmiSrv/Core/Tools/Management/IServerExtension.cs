/*
 * Contract with a single Init method returning an ErrorValue.
 */
namespace TcHmiSrv.Core.Tools.Management
{
    public interface IServerExtension
    {
        // MARK: Methods
        ErrorValue Init();
    }
}
