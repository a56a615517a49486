/*
 * Listener kinds with implicit numbering: Config is 0 and each later member adds one, up to
 * GlobalRequest at 19, so reordering changes the numbers.
 */
namespace TcHmiSrv.Core
{
    public enum ListenerType
    {
        // MARK: Values
        Config = 0,
        EventLocalization,
        Alarm,
        Request,
        Subscription,
        Session,
        Shutdown,
        Historize,
        Auth,
        File,
        Command,
        Script,
        CommitConfig,
        ExportConfig,
        Event,
        AsyncRequest,
        AsyncEventLocalization,
        Http,
        AsyncHttp,
        GlobalRequest
    }
}
