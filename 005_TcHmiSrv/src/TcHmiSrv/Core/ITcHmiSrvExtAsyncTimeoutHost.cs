/*
 * Declares a settable RequestTimeout and RemoteRequestTimeoutInterval plus a getter and setter for
 * a remote request timeout, each in sync and Task-returning forms, with and without a
 * CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

// MARK: Using Directives

namespace TcHmiSrv.Core
{
    public interface ITcHmiSrvExtAsyncTimeoutHost
    {
        // MARK: Properties
        TimeSpan RequestTimeout { get; set; }

        TimeSpan RemoteRequestTimeoutInterval { get; set; }


        // MARK: Methods
        Task<TimeSpan> GetRemoteRequestTimeoutAsync(CancellationToken cancellationToken);

        Task<TimeSpan> GetRemoteRequestTimeoutAsync();

        TimeSpan GetRemoteRequestTimeout(CancellationToken cancellationToken);

        TimeSpan GetRemoteRequestTimeout();

        /// <summary>
        /// The setter takes the timeout either as whole milliseconds in an int or as a TimeSpan,
        /// each in four forms.
        /// </summary>
        Task SetRemoteRequestTimeoutAsync(int millisecondsTimeout, CancellationToken cancellationToken);

        Task SetRemoteRequestTimeoutAsync(int millisecondsTimeout);

        void SetRemoteRequestTimeout(int millisecondsTimeout, CancellationToken cancellationToken);

        void SetRemoteRequestTimeout(int millisecondsTimeout);

        Task SetRemoteRequestTimeoutAsync(TimeSpan timeout, CancellationToken cancellationToken);

        Task SetRemoteRequestTimeoutAsync(TimeSpan timeout);

        void SetRemoteRequestTimeout(TimeSpan timeout, CancellationToken cancellationToken);

        void SetRemoteRequestTimeout(TimeSpan timeout);
    }
}
