/*
 * Blocking and awaiting helpers for tasks. The private WaitForCompletion is the core: it waits up
 * to a timeout, reports a canceled task as completed and lets other failures propagate; public
 * overloads convert TimeSpan values, default the token, add a TimeoutException when time runs out,
 * or follow the wait with CheckStatus. GetAwaitable applies ConfigureAwait(false), and Retard
 * wraps Task.Delay so cancellation is reported, not thrown.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Internals.Synchronization.Tasks.Extensions;

internal static class TaskExtensions
{
    static void CheckStatus(this Task task, CancellationToken token)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(task, nameof(task));

        // A faulted task rethrows its AggregateException; a canceled one becomes
        // OperationCanceledException carrying token; a successful one passes.
        if (task.IsFaulted) throw (Exception) task.Exception ?? new InvalidOperationException("Task failed without exception.");

        if (task.IsCanceled) throw new OperationCanceledException(token);
    }

    private static bool WaitForCompletion(this Task task, int millisecondsTimeout, CancellationToken cancellationToken)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(task, nameof(task));

        // An already finished task returns true without throwing, even if it faulted or was
        // canceled.
        if (task.IsCompleted) return true;

        try
        {
            // Returns false on timeout; a canceled cancellationToken makes Wait throw
            // OperationCanceledException, which is not caught here.
            return task.Wait(millisecondsTimeout, cancellationToken);
        }
        catch (AggregateException ex)
        {
            var completedByCancellation = false;

            // Exactly one TaskCanceledException, as Wait reports for a canceled task, counts as
            // completion; any other inner exception, a second cancellation or an empty list
            // rethrows the original AggregateException.
            foreach (var innerException in ex.InnerExceptions)
            {
                if (innerException is TaskCanceledException && !completedByCancellation)
                {
                    completedByCancellation = true;

                    continue;
                }

                throw;
            }

            if (completedByCancellation) return true;

            throw;
        }
    }

    /// <summary>
    /// TimeSpan overloads go through GetMilliseconds, so Timeout.InfiniteTimeSpan becomes -1, an
    /// infinite wait.
    /// </summary>
    public static bool WaitForCompletion(this Task task, TimeSpan timeout, CancellationToken cancellationToken) => task.WaitForCompletion((int) timeout.GetMilliseconds(), cancellationToken);

    public static bool WaitForCompletion(this Task task, int millisecondsTimeout) => task.WaitForCompletion(millisecondsTimeout, CancellationToken.None);

    /// <summary>
    /// Waits without a limit or token; a canceled task returns normally, and one that faults during
    /// the wait throws AggregateException.
    /// </summary>
    public static void WaitForCompletion(this Task task)
    {
        if (!task.WaitForCompletion(Timeout.Infinite, CancellationToken.None)) Trace.WriteLine($"The task with the following ID was not completed: {task.Id}");
    }

    private static void WaitForCompletionAndThrowException(this Task task, int millisecondsTimeout, CancellationToken cancellationToken)
    {
        if (!task.WaitForCompletion(millisecondsTimeout, cancellationToken)) throw new TimeoutException("The specified task has not completed within the specified interval.");
    }

    public static void WaitForCompletionAndThrowException(this Task task, TimeSpan timeout) => task.WaitForCompletionAndThrowException((int) timeout.GetMilliseconds(), CancellationToken.None);

    private static void WaitForCompletionAndCheckStatus(this Task task, int millisecondsTimeout, CancellationToken cancellationToken, CancellationToken token)
    {
        // The wait treats cancellation as completion, so CheckStatus afterwards turns a canceled
        // task into OperationCanceledException; cancellationToken stops the wait while token only
        // labels that exception.
        task.WaitForCompletionAndThrowException(millisecondsTimeout, cancellationToken);
        task.CheckStatus(token);
    }

    private static void WaitForCompletionAndCheckStatus(this Task task, TimeSpan timeout, CancellationToken cancellationToken, CancellationToken token) => task.WaitForCompletionAndCheckStatus((int) timeout.GetMilliseconds(), cancellationToken, token);

    public static void WaitForCompletionAndCheckStatus(this Task task, TimeSpan timeout, CancellationToken token) => task.WaitForCompletionAndCheckStatus(timeout, CancellationToken.None, token);

    public static void WaitForCompletionAndCheckStatus(this Task task, CancellationToken token) => task.WaitForCompletionAndCheckStatus(Timeout.Infinite, CancellationToken.None, token);

    private static ConfiguredTaskAwaitable GetAwaitable(this Task task, bool continueOnCapturedContext) => task.ConfigureAwait(continueOnCapturedContext);

    /// <summary>
    /// Continuations resume without the captured synchronization context.
    /// </summary>
    public static ConfiguredTaskAwaitable GetAwaitable(this Task task) => task.GetAwaitable(false);

    private static ConfiguredTaskAwaitable<T> GetAwaitable<T>(this Task<T> task, bool continueOnCapturedContext) => task.ConfigureAwait(continueOnCapturedContext);

    public static ConfiguredTaskAwaitable<T> GetAwaitable<T>(this Task<T> task) => task.GetAwaitable(false);

    /// <summary>
    /// WhenAny over the single delay completes successfully even when the delay is canceled,
    /// returning the delay task, so callers check IsCanceled instead of catching; a negative delay
    /// other than -1 ms throws from Task.Delay.
    /// </summary>
    public static Task<Task> Retard(TimeSpan retardation, CancellationToken cancellationToken) => Task.WhenAny(Task.Delay(retardation, cancellationToken));

    public static Task<Task> Retard(int millisecondsRetardation, CancellationToken cancellationToken) => Task.WhenAny(Task.Delay(millisecondsRetardation, cancellationToken));
}
