/*
 * Turns a WaitHandle wait into a task without blocking a thread.
 * ThreadPool.RegisterWaitForSingleObject runs SetResult once, with true on signal and false on
 * timeout, completing a TaskCompletionSource; an optional cancellation registration cancels that
 * source instead. The finally block unregisters the wait however the task ended.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Internals.Synchronization.Tasks.Extensions;

internal static class WaitHandleExtensions
{
    static void SetResult(object state, bool timedOut)
    {
        var taskCompletionSource = (TaskCompletionSource<bool>) state;
        var result = !timedOut;

        // This does nothing when the source is already completed, for example after a cancellation
        // has won the race.
        taskCompletionSource.TrySetResult(result);
    }

    static void SetCanceled(object state)
    {
        var taskCompletionSource = (TaskCompletionSource<bool>) state;

        taskCompletionSource.TrySetCanceled();
    }

    static void Unregister(RegisteredWaitHandle registeredWaitHandle)
    {
        // Unregister(null) asks for no completion signal; a false return raises
        // InvalidOperationException.
        if (registeredWaitHandle is not null && !registeredWaitHandle.Unregister(null))
            throw new InvalidOperationException("Cannot unregister the registered wait handle.");
    }

    private static async Task<bool> WaitOneAsync(this WaitHandle waitHandle, int millisecondsTimeout, CancellationToken cancellationToken)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(waitHandle, nameof(waitHandle));

        // An already canceled token ends the call before anything is registered; in this async
        // method that yields a canceled task rather than a synchronous throw.
        cancellationToken.ThrowIfCancellationRequested();

        var taskCompletionSource = new TaskCompletionSource<bool>();
        var registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle, SetResult, taskCompletionSource, millisecondsTimeout, true);

        try
        {
            // The registration is disposed when the await finishes, before the wait handle is
            // unregistered; a cancellation makes the await throw TaskCanceledException.
            using (cancellationToken.Register(SetCanceled, taskCompletionSource))
            {
                var result = await taskCompletionSource.Task.GetAwaitable();

                return result;
            }
        }
        finally
        {
            Unregister(registeredWaitHandle);
        }
    }

    /// <summary>
    /// Returns a plain Task, so the boolean result is dropped; with an infinite timeout it ends
    /// only on signal or cancellation.
    /// </summary>
    public static Task WaitOneAsync(this WaitHandle waitHandle, CancellationToken cancellationToken) => waitHandle.WaitOneAsync(Timeout.Infinite, cancellationToken);

    /// <summary>
    /// The default -1 is an infinite timeout; without a token this wait cannot be canceled.
    /// </summary>
    public static async Task<bool> WaitOneAsync(this WaitHandle waitHandle, int millisecondsTimeout = -1)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(waitHandle, nameof(waitHandle));

        var taskCompletionSource = new TaskCompletionSource<bool>();
        var registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(waitHandle, SetResult, taskCompletionSource, millisecondsTimeout, true);

        try
        {
            var result = await taskCompletionSource.Task.GetAwaitable();

            return result;
        }
        finally
        {
            Unregister(registeredWaitHandle);
        }
    }
}
