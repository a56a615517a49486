/*
 * Declares a debug-configuration switch, a read-only flag showing whether it is on, and a
 * wait-for-debugger call that returns bool.
 */
using System.Threading;
using System.Threading.Tasks;

// MARK: Using Directives

namespace TcHmiSrv.Core
{
    public interface ITcHmiSrvExtAsyncDebugHost
    {
        // MARK: Properties
        bool DebugConfigurationEnabled
        {
            get;
        }

        // MARK: Methods
        void EnableDebugConfiguration();

        /// <summary>
        /// The wait comes in eight forms: sync or async, each with or without signalBreakpoint and
        /// with or without a CancellationToken.
        /// </summary>
        Task<bool> WaitForDebuggerAsync(bool signalBreakpoint, CancellationToken cancellationToken);

        bool WaitForDebugger(bool signalBreakpoint, CancellationToken cancellationToken);

        Task<bool> WaitForDebuggerAsync(bool signalBreakpoint);

        bool WaitForDebugger(bool signalBreakpoint);

        Task<bool> WaitForDebuggerAsync(CancellationToken cancellationToken);

        bool WaitForDebugger(CancellationToken cancellationToken);

        Task<bool> WaitForDebuggerAsync();

        bool WaitForDebugger();
    }
}
