/*
 * Reads the current time from the server host's steady clock, failing when no such host is
 * available.
 */
namespace TcHmiSrv.Core
{
    using General;
    using System;
    using System.Diagnostics;

    public static class SteadyTime
    {
        #region Field members

        /// <summary>
        /// Read once when the class initializes; if AsyncHost is null then, Now throws on every
        /// call, and a host lacking the interface fails the cast.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ITcHmiSrvExtSteadyClockHost? s_host = (ITcHmiSrvExtSteadyClockHost?)TcHmiApplication.AsyncHost;

        #endregion

        #region Properties

        public static DateTime Now
        {
            get
            {
                if (s_host is null)
                {
                    throw new InvalidOperationException("Cannot get the current date and time from the steady clock of the TwinCAT HMI server because the host is null.");
                }

                return s_host.SteadyNow;
            }
        }

        #endregion
    }
}
