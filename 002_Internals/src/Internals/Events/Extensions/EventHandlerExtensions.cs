/*
 * Invoke helpers for delegates that act as events. The async form runs every subscriber on its own
 * task and waits for all of them. The two Return forms call subscribers in order and stop at the
 * first one that gives a result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using Internals.Synchronization.Tasks.Extensions;

namespace Internals.Events.Extensions
{
    internal static class EventHandlerExtensions
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly TaskFactory s_taskFactory = Task.Factory;

        /// <summary>
        /// A null handler completes at once. Each delegate starts as a LongRunning task on the
        /// default scheduler, and Unwrap yields the task the handler returns, so awaiting covers
        /// the handler's own async work. A handler that throws faults only its own task and doesn't
        /// stop the others. Task.WhenAll finishes only after every task has ended, faulted ones
        /// included.
        /// </summary>
        public static async Task InvokeAsync<TEventArgs>(this Func<object, TEventArgs, Task> handler, object sender, TEventArgs e)
        {
            if (handler != null)
            {
                var @delegates = handler.GetInvocationList();

                var tasks = new List<Task>(@delegates.Length);

                foreach (var @delegate in @delegates)
                {
                    try
                    {
                        var task = s_taskFactory.StartNew(() =>
                        {
                            var a_sender = sender;
                            var a_e = e;

                            return ((Func<object, TEventArgs, Task>)@delegate)(a_sender, a_e);
                        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();

                        tasks.Add(task);
                    }
                    catch (Exception exception)
                    {
                        // Reached only if starting the task itself fails. That failure then joins
                        // the others as a faulted task.
                        tasks.Add(Task.FromException(exception));
                    }
                }

                await Task.WhenAll(tasks).GetAwaitable();
            }
        }

        /// <summary>
        /// Handlers after the first non-null result are not called. Null comes back when the
        /// handler is null or every subscriber returns null.
        /// </summary>
        public static TResult Return<TEventArgs, TResult>(this Func<object, TEventArgs, TResult> eventHandler, object sender, TEventArgs e) where TResult : class
        {
            if (eventHandler != null)
            {
                var @delegates = eventHandler.GetInvocationList();

                foreach (var @delegate in @delegates)
                {
                    TResult result = ((Func<object, TEventArgs, TResult>)@delegate)(sender, e);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Works like the reference form and stops at the first result that has a value. When none
        /// has one, default(TResult) comes back, for example 0 for int, which callers can't tell
        /// apart from a handler that returned 0.
        /// </summary>
        public static TResult Return<TEventArgs, TResult>(this Func<object, TEventArgs, TResult?> eventHandler, object sender, TEventArgs e) where TResult : struct
        {

            if (eventHandler != null)
            {
                var @delegates = eventHandler.GetInvocationList();

                foreach (var @delegate in @delegates)
                {
                    TResult? result = ((Func<object, TEventArgs, TResult?>)@delegate)(sender, e);

                    if (result.HasValue)
                    {
                        return result.Value;
                    }
                }
            }

            return default;
        }
    }
}
