/*
 * Watches whether a debugger is attached by polling Debugger.IsAttached in an async loop, but only
 * while either event has at least one handler. When the state changes, it raises the attached or
 * detached handlers, and any exception they throw is passed to Error. Adding the first handler to
 * either event creates a new cancellation source and starts the loop. Removing the last handler
 * cancels that source without waiting. The public Cancel cancels the source and also blocks until
 * the loop finishes. s_debuggerLock serialises handler changes and handler calls, while
 * s_cancellationLock guards replacing the source and the task.
 */
namespace Internals.Diagnostics;

using Internals.Delegates.Extensions;
using Internals.Events;
using Internals.Synchronization.Tasks.Extensions;
using System;
using System.Diagnostics;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Helps with the management of debugger events.
/// </summary>
internal static class DebuggerEvents
{
    /// <summary>
    /// Held while handlers are added or removed and while they are invoked, so a removal cannot
    /// overlap a running notification.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly object s_debuggerLock = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly object s_cancellationLock = new();

    /// <summary>
    /// Replaced each time polling starts. Each loop keeps its own copy taken when it starts.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static CancellationTokenSource? s_cancellationTokenSource;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static Task? s_checkDebuggerStatusTask;

    private static event EventHandler? DebuggerAttachedCore;

    private static event EventHandler? DebuggerDetachedCore;

    /// <summary>
    /// Gets or sets the interval in which the state of a debugger will be checked.
    /// </summary>
    public static TimeSpan Interval
    {
        // Read before each wait, so a change takes effect from the next poll.
        get;
        set;
    } = new TimeSpan(0, 0, 1);

    /// <summary>
    /// Gets a value that indicates whether the event monitor is running;
    /// </summary>
    public static bool IsRunning
    {
        get
        {
            // Copied once so the null check and IsCompleted read the same task.
            var task = s_checkDebuggerStatusTask;

            return task is not null && !task.IsCompleted;
        }
    }

    /// <summary>
    /// Attached event.
    /// </summary>
    public static event EventHandler? DebuggerAttached
    {
        add
        {
            // The handler count is checked inside the same lock, so two concurrent additions
            // cannot both see a count of one.
            lock (s_debuggerLock)
            {
                DebuggerAttachedCore += value;

                SubscriberAdded();
            }
        }
        remove
        {
            lock (s_debuggerLock)
            {
                DebuggerAttachedCore -= value;

                SubscriberRemoved();
            }
        }
    }

    /// <summary>
    /// Detached event.
    /// </summary>
    public static event EventHandler? DebuggerDetached
    {
        add
        {
            lock (s_debuggerLock)
            {
                DebuggerDetachedCore += value;

                SubscriberAdded();
            }
        }
        remove
        {
            lock (s_debuggerLock)
            {
                DebuggerDetachedCore -= value;

                SubscriberRemoved();
            }
        }
    }

    /// <summary>
    /// Error event.
    /// </summary>
    public static event EventHandler<ErrorEventArgs>? Error;

    /// <summary>
    /// GetInvocationCount returns 0 for an event with no handlers, so the total counts handlers
    /// across both events.
    /// </summary>
    private static int SubscriberCount()
    {
        return DebuggerAttachedCore.GetInvocationCount() + DebuggerDetachedCore.GetInvocationCount();
    }

    /// <summary>
    /// Monitor locks are re-entrant, so taking this lock again from inside the loop's locked block
    /// does not block.
    /// </summary>
    private static void Invoke(EventHandler? handler)
    {
        lock (s_debuggerLock)
        {
            try
            {
                handler?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Error?.Invoke(null, new ErrorEventArgs(exception));
            }
        }
    }

    private static async Task CheckDebuggerStatusAsync()
    {
        // Not cancelled yet?
        var cancellationTokenSource = s_cancellationTokenSource!;

        if (!cancellationTokenSource.IsCancellationRequested)
        {
            // Was attached before?
            var wasAttached = Debugger.IsAttached;

            // Get cancellation token once
            var cancellationToken = cancellationTokenSource.Token;

            while (!cancellationTokenSource.IsCancellationRequested)
            {
                // Waits for Interval and can be cut short by the token. A cancelled wait ends the
                // loop at once.
                using (var retardationTask = Synchronization.Tasks.Extensions.TaskExtensions.Retard(Interval, cancellationToken))
                {
                    var task = await retardationTask.GetAwaitable();

                    if (task.IsCanceled)
                    {
                        break;
                    }
                }

                // Is attached?
                var isAttached = Debugger.IsAttached;

                // Status changed?
                if (wasAttached ^ isAttached)
                {
                    // Invoke
                    lock (s_debuggerLock)
                    {
                        // Checked again under s_debuggerLock, because SubscriberRemoved cancels
                        // while holding that lock. Once the last handler is removed, no further
                        // notification is raised.
                        if (!cancellationTokenSource.IsCancellationRequested)
                        {
                            Invoke(isAttached ? DebuggerAttachedCore : DebuggerDetachedCore);
                        }
                    }
                }

                // Store
                wasAttached = isAttached;
            }
        }
    }

    private static void WaitForCheckDebuggerStatusCompletion()
    {
        var task = s_checkDebuggerStatusTask;

        if (task is null)
        {
            return;
        }

        task.WaitForCompletion();
    }

    private static void SubscriberAdded()
    {
        // Only the first subscriber across both events starts polling. Each run keeps its own
        // source, so a cancelled earlier run ends on its own after its source is replaced.
        if (SubscriberCount() is 1)
        {
            lock (s_cancellationLock)
            {
                // Must be assigned before the loop starts, because the loop reads this field on
                // its first synchronous step.
                s_cancellationTokenSource = new();
                s_checkDebuggerStatusTask = CheckDebuggerStatusAsync();
            }
        }
    }

    private static void SubscriberRemoved()
    {
        if (SubscriberCount() is 0)
        {
            // Passes false so it does not wait, since the caller holds s_debuggerLock, which the
            // loop may need before it can finish.
            Cancel(false);
        }
    }

    private static void Cancel(bool waitForCompletion)
    {
        lock (s_cancellationLock)
        {
            if (s_cancellationTokenSource is not null)
            {
                // Only requests cancellation. The source stays in place until the next start
                // replaces it.
                s_cancellationTokenSource.Cancel();

                if (waitForCompletion)
                {
                    WaitForCheckDebuggerStatusCompletion();
                }
            }
        }
    }

    /// <summary>
    /// Cancels the event monitoring.
    /// </summary>
    public static void Cancel()
    {
        // Waits for the loop to end. Registered handlers stay attached, so polling starts again
        // only when the combined handler count next reaches one.
        Cancel(true);
    }
}
