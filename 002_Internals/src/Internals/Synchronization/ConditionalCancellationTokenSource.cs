using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Internals.Synchronization.Tasks.Extensions;

namespace Internals.Synchronization;

/// <summary>
/// Provides a cancellation token source that is canceled when a specific condition is met or a timeout expires.
/// </summary>
/// <typeparam name="T">The type of the object that is used to check the condition.</typeparam>
internal class ConditionalCancellationTokenSource<T> : CancellationTokenSource
{
    /// <summary>
    /// The task for the checking of the condition.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Task _checkConditionTask;

    /// <summary>
    /// The cancellation token source that is used to cancel the token source even before the condition is satisfied or a timeout expires.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly CancellationTokenSource _cancellationTokenSource = new();  

    /// <summary>
    /// The object that is used to synchronize the access to the cancellation token source.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _cancellationTokenSourceLock = new();

    /// <summary>
    /// The object that is used to synchronize the disposal of the source.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _isDisposedLock = new();
    
    /// <summary>
    /// <c>true</c> if the source has been disposed; otherwise, <c>false</c>.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConditionalCancellationTokenSource{T}"/> class.
    /// </summary>
    /// <param name="condition">The condition against which the object is checked.</param>
    /// <param name="state">The state that should be passed to the condition.</param>
    /// <param name="timeout">The time to wait before checking the condition again.</param>
    /// <exception cref="ArgumentNullException"><paramref name="condition"/> is <c>null</c>.</exception>
    public ConditionalCancellationTokenSource(Func<T, bool> condition, T state, TimeSpan timeout) 
    {
        if (condition is null) throw new ArgumentNullException(nameof(condition));
        
        // The check starts immediately in the constructor and runs until the condition holds, this
        // source is canceled, or the source is disposed.
        _checkConditionTask = CheckConditionAsync(condition, state, timeout);
    }
  
    /// <summary>
    /// Repeatedly checks the condition.
    /// </summary>
    /// <param name="condition">The condition that should be checked.</param>
    /// <param name="state">The state that should be passed to the condition.</param>
    /// <param name="timeout">The time to wait before checking the condition againg.</param>
    private async Task CheckConditionAsync(Func<T, bool> condition, T state, TimeSpan timeout)
    { 
        /* Cancel the operation after the condition is satisfied (indirectly through the linked source),
         * when the original source is cancelled (either directly or indirectly through the linked source from the creator) or
         * if the source is disposed (directly through the cancellation token source). */
        using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(Token, _cancellationTokenSource.Token))
        {
            var cancellationToken = cancellationTokenSource.Token;

            // The condition is checked before the first wait, so a condition already true cancels
            // the source without delay; each later check happens after one timeout interval.
            while (!ExecuteCondition(condition, state))
            {
                using var retardationTask = timeout.Retard(cancellationToken);
                var task = await retardationTask.GetAwaitable();

                // Cancellation of the linked token ends the loop without checking the condition
                // again.
                if (task.IsCanceled)
                {
                    break;
                }
            }
        }

        // Cancel runs under the same lock that disposal takes, so it is never called on an already
        // disposed base source; once disposed, the condition result is dropped.
        lock (_cancellationTokenSourceLock)
        {
            if (!_isDisposed)
            {
                Cancel();
            }
        }
    }

    /// <summary>
    /// Executes the condition.
    /// </summary>
    /// <param name="condition">The condition that should be executed.</param>
    /// <param name="state">The state that should be passed to the condition.</param>
    /// <returns><c>true</c> if the condition if the token source is cancelled or the condition is satisfied; otherwise, <c>false</c>.</returns>
    private bool ExecuteCondition(Func<T, bool> condition, T state)
    {
        // The condition is only invoked while neither source has been canceled, so it is not run
        // after disposal has begun.
        return IsCancellationRequested || _cancellationTokenSource.IsCancellationRequested || condition.Invoke(state);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        lock (_isDisposedLock)
        {
            if (!_isDisposed)
            {
                // Signal the task to release resources and exit, if dispose is initiated by public calling synchronous Dispose method.
                if (disposing)
                {
                    // The private source is canceled first so the loop stops waiting; waiting on
                    // the task before disposing it keeps the linked token source from using a
                    // disposed source.
                    _cancellationTokenSource.Cancel();
                    /* Wait for the task to release resources and exit before releasing the resources put aside for the task. */
                    _checkConditionTask.WaitForCompletion();
                    _cancellationTokenSource.Dispose();
                }
                
                // Synchronization is needed here to provide exclusive access to the token source and to prevent the task from referencing the token source while it is being disposed.                
                lock (_cancellationTokenSourceLock)
                {
                    // The flag is set under the lock the check task uses, so the task either
                    // cancels before base disposal or sees the flag and skips Cancel.
                    _isDisposed = true;
                    base.Dispose(disposing);
                }
            }
        }
    }
}
