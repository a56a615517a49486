/*
 * Lets code await a WaitHandle. Each wait registers a one-shot thread-pool wait whose callback
 * completes a TaskCompletionSource with true when the handle is signaled or false on timeout. The
 * registration is removed in a finally block once the task completes. The cancellable form also
 * registers SetCanceled on the token, so whichever callback runs first decides the outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Internals.Synchronization.Tasks.Extensions
{
    internal static class WaitHandleExtensions
    {
        #region Methods

        private static void SetResult(object state, bool timedOut)
        {
            var completionSource = (TaskCompletionSource<bool>)state;
            var result = !timedOut;

            // Does nothing when the source is already complete, for example after it was canceled
            // first.
            completionSource.TrySetResult(result);
        }

        private static void SetCanceled(object state)
        {
            var completionSource = (TaskCompletionSource<bool>)state;

            // Does nothing when the source is already complete, for example after the handle was
            // signaled first.
            completionSource.TrySetCanceled();
        }

        /// <summary>
        /// Unregister returns false when the registration cannot be removed, and that result is
        /// raised as an exception. Passing null means no handle is signaled on removal.
        /// </summary>
        private static void Unregister(RegisteredWaitHandle registeredWaitHandle)
        {
            if (registeredWaitHandle != null && !registeredWaitHandle.Unregister(null))
            {
                throw new InvalidOperationException("Cannot unregister the registered wait handle.");
            }
        }

        private static async Task<bool> WaitOneAsync(this WaitHandle waitHandle, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            if (waitHandle == null)
            {
                throw new ArgumentNullException(nameof(waitHandle));
            }

            // Checked before registering, so an already canceled token ends the returned task as
            // canceled without touching the handle.
            cancellationToken.ThrowIfCancellationRequested();

            var completionSource = new TaskCompletionSource<bool>();
            var registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle, SetResult, completionSource, millisecondsTimeout, true);

            try
            {
                // The token registration is disposed before the finally block runs, which keeps
                // SetCanceled from firing after the wait is over. A cancellation completes the
                // task as canceled, so the await throws TaskCanceledException.
                await using (cancellationToken.Register(SetCanceled, completionSource))
                {
                    return await completionSource.Task.GetAwaitable();
                }
            }
            finally
            {
                Unregister(registeredWaitHandle);
            }
        }

        /// <summary>
        /// With an infinite timeout the result can only be true, so it is returned as a plain Task.
        /// </summary>
        public static Task WaitOneAsync(this WaitHandle waitHandle, CancellationToken cancellationToken)
        {
            return waitHandle.WaitOneAsync(Timeout.Infinite, cancellationToken);
        }

        public static async Task<bool> WaitOneAsync(this WaitHandle waitHandle, int millisecondsTimeout = Timeout.Infinite)
        {
            if (waitHandle == null)
            {
                throw new ArgumentNullException(nameof(waitHandle));
            }

            var completionSource = new TaskCompletionSource<bool>();
            var registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle, SetResult, completionSource, millisecondsTimeout, true);

            try
            {
                return await completionSource.Task.GetAwaitable();
            }
            finally
            {
                Unregister(registeredWaitHandle);
            }
        }

        #endregion Methods
    }
}
