namespace TcHmiSrv.Core
{
    /// <summary>
    /// Joins the host interfaces, so one object serves all of them.
    /// </summary>
    internal interface ITcHmiSrvExtMultiHost : ITcHmiSrvExtAsyncHost, ITcHmiSrvExtAsyncDebugHost, ITcHmiSrvExtAsyncTimeoutHost, ITcHmiSrvExtSteadyClockHost
    {
    }
}
