/*
 * A cancellation token source that cancels itself once a caller-supplied predicate over a state
 * value becomes true. The constructor starts a loop that tests the predicate, waits the given
 * interval and tests again, ending early if this source or a private inner source is canceled.
 * Dispose cancels the inner source, waits for the loop, then disposes, and a lock shared with the
 * disposed flag keeps the loop from calling Cancel on a disposed source.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Internals.Synchronization.Tasks.Extensions;

namespace Internals.Synchronization;

internal sealed class ConditionalCancellationTokenSource<T> : CancellationTokenSource
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly CancellationTokenSource _cancellationTokenSource = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly Task _checkConditionTask;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly object _cancellationTokenSourceLock = new();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _isDisposed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly object _isDisposedLock = new();

    public ConditionalCancellationTokenSource(Func<T, bool> condition, T state, TimeSpan timeout)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(condition, nameof(condition));

        // The async method runs synchronously up to its first await, so the predicate is first
        // evaluated here, on the constructing thread, before the constructor returns.
        _checkConditionTask = CheckConditionAsync(condition, state, timeout);
    }

    void DisposeSync(bool disposing)
    {
        lock (_cancellationTokenSourceLock)
        {
            _isDisposed = true;

            base.Dispose(disposing);
        }
    }

    private async Task CheckConditionAsync(Func<T, bool> condition, T state, TimeSpan timeout)
    {
        // Linking Token with the inner source lets either an outside Cancel or Dispose interrupt a
        // pending delay.
        using (var cancellationTokenSource = CreateLinkedTokenSource(Token, _cancellationTokenSource.Token))
        {
            var cancellationToken = cancellationTokenSource.Token;

            while (!ExecuteCondition(condition, state))
            {
                // Retard does not throw on cancellation; a canceled delay shows up as IsCanceled
                // on the returned inner task, which ends the loop.
                using (var retarderTask = Tasks.Extensions.TaskExtensions.Retard(timeout, cancellationToken))
                {
                    var cancellationTask = await retarderTask.GetAwaitable();

                    if (cancellationTask.IsCanceled) break;
                }
            }
        }

        lock (_cancellationTokenSourceLock)
        {
            // Cancel runs only under the lock DisposeSync takes to set the flag, so it cannot run
            // once base disposal has begun.
            if (!_isDisposed) Cancel();
        }
    }

    bool ExecuteCondition(Func<T, bool> condition, T state) => IsCancellationRequested || _cancellationTokenSource.IsCancellationRequested || condition(state);

    protected override void Dispose(bool disposing)
    {
        lock (_isDisposedLock)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Cancel();

                    // The loop only takes _cancellationTokenSourceLock, so waiting for it while
                    // _isDisposedLock is held does not block it on a lock.
                    _checkConditionTask.WaitForCompletion();

                    _cancellationTokenSource.Dispose();
                }

                DisposeSync(disposing);
            }
        }
    }
}
