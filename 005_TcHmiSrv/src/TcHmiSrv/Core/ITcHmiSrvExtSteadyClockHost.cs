/*
 * Internal contract exposing one read-only DateTime, SteadyNow.
 */
using System;

namespace TcHmiSrv.Core
{
    internal interface ITcHmiSrvExtSteadyClockHost
    {
        // MARK: Properties
        DateTime SteadyNow { get; }
    }
}
