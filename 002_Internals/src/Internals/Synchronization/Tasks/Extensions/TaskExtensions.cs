/*
 * Blocking and awaiting helpers for tasks. WaitForCompletion waits with a timeout and an optional
 * token and returns whether the task finished, treating a canceled task as finished.
 * WaitForCompletionAndThrowException turns a false result into TimeoutException.
 * WaitForCompletionAndCheckStatus then calls CheckStatus to surface the task's fault or
 * cancellation. TimeSpan timeouts become milliseconds through GetMilliseconds, GetAwaitable
 * applies ConfigureAwait(false), and Retard wraps a delay in WhenAny.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Internals.Synchronization.Tasks.Extensions
{
    internal static class TaskExtensions
    {
        #region Methods

        /// <summary>
        /// Meant to run after the wait, because a task that is still running passes without an
        /// exception. A faulted task's AggregateException is thrown as it is. A canceled task
        /// becomes an OperationCanceledException that carries the given token rather than the
        /// task's own.
        /// </summary>
        private static void CheckStatus(this Task task, CancellationToken token)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (task.IsFaulted)
            {
                var exception = task.Exception;
                if (exception == null)
                {
                    throw new InvalidOperationException("Task failed without exception.");
                }

                throw exception;
            }

            if (task.IsCanceled)
            {
                throw new OperationCanceledException(token);
            }
        }

        /// <summary>
        /// An already completed task returns true without calling Wait, so its fault is not raised
        /// here. Otherwise, Wait returns false on timeout and throws OperationCanceledException
        /// when cancellationToken fires. It wraps the task's own fault or cancellation in an
        /// AggregateException.
        /// </summary>
        private static bool WaitForCompletion(this Task task, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (task.IsCompleted)
            {
                return true;
            }

            try
            {
                return task.Wait(millisecondsTimeout, cancellationToken);
            }
            catch (AggregateException exception)
            {
                // Returns true only when the aggregate holds exactly one TaskCanceledException,
                // meaning the task itself was canceled. Any other exception, or a second one,
                // rethrows the aggregate unchanged.
                var cancelled = false;
                foreach (var innerException in exception.InnerExceptions)
                {
                    if (innerException is not TaskCanceledException || cancelled)
                    {
                        throw;
                    }

                    cancelled = true;
                }

                if (cancelled)
                {
                    return true;
                }

                throw;
            }
        }

        public static bool WaitForCompletion(this Task task, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return task.WaitForCompletion(timeout.GetMilliseconds(), cancellationToken);
        }

        public static bool WaitForCompletion(this Task task, int millisecondsTimeout)
        {
            return task.WaitForCompletion(millisecondsTimeout, CancellationToken.None);
        }

        /// <summary>
        /// With an infinite timeout, Wait returns only when the task has completed. A fault still
        /// propagates as an AggregateException.
        /// </summary>
        public static void WaitForCompletion(this Task task)
        {
            if (!task.WaitForCompletion(Timeout.Infinite, CancellationToken.None))
            {
                Trace.WriteLine("The task with the following ID was not completed: " + task.Id);
            }
        }

        private static void WaitForCompletionAndThrowException(this Task task, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            if (!task.WaitForCompletion(millisecondsTimeout, cancellationToken))
            {
                throw new TimeoutException("The specified task has not completed within the specified interval.");
            }
        }

        public static void WaitForCompletionAndThrowException(this Task task, TimeSpan timeout)
        {
            task.WaitForCompletionAndThrowException(timeout.GetMilliseconds(), CancellationToken.None);
        }

        /// <summary>
        /// cancellationToken aborts only the wait, while token is the one a canceled task is
        /// reported with. The public overloads pass CancellationToken.None for the wait token.
        /// </summary>
        private static void WaitForCompletionAndCheckStatus(this Task task, int millisecondsTimeout, CancellationToken cancellationToken, CancellationToken token)
        {
            task.WaitForCompletionAndThrowException(millisecondsTimeout, cancellationToken);
            task.CheckStatus(token);
        }

        private static void WaitForCompletionAndCheckStatus(this Task task, TimeSpan timeout, CancellationToken cancellationToken, CancellationToken token)
        {
            task.WaitForCompletionAndCheckStatus(timeout.GetMilliseconds(), cancellationToken, token);
        }

        public static void WaitForCompletionAndCheckStatus(this Task task, TimeSpan timeout, CancellationToken token)
        {
            task.WaitForCompletionAndCheckStatus(timeout, CancellationToken.None, token);
        }

        public static void WaitForCompletionAndCheckStatus(this Task task, CancellationToken token)
        {
            task.WaitForCompletionAndCheckStatus(Timeout.Infinite, CancellationToken.None, token);
        }

        private static ConfiguredTaskAwaitable GetAwaitable(this Task task, bool continueOnCapturedContext)
        {
            return task.ConfigureAwait(continueOnCapturedContext);
        }

        public static ConfiguredTaskAwaitable GetAwaitable(this Task task)
        {
            return task.GetAwaitable(false);
        }

        private static ConfiguredTaskAwaitable<T> GetAwaitable<T>(this Task<T> task, bool continueOnCapturedContext)
        {
            return task.ConfigureAwait(continueOnCapturedContext);
        }

        public static ConfiguredTaskAwaitable<T> GetAwaitable<T>(this Task<T> task)
        {
            return task.GetAwaitable(false);
        }

        /// <summary>
        /// WhenAny over the single delay completes when the delay does, without throwing even when
        /// the delay is canceled. The caller sees a cancellation only by inspecting the returned
        /// inner task.
        /// </summary>
        public static Task<Task> Retard(TimeSpan retardation, CancellationToken cancellationToken)
        {
            return Task.WhenAny(Task.Delay(retardation, cancellationToken));
        }

        public static Task<Task> Retard(int millisecondsRetardation, CancellationToken cancellationToken)
        {
            return Task.WhenAny(Task.Delay(millisecondsRetardation, cancellationToken));
        }

        #endregion Methods
    }
}
