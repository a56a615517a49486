/*
 * Blocking wait and ConfigureAwait(false) helpers for ValueTask.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Internals.Synchronization.Tasks.Extensions;

internal static class ValueTaskExtensions
{
    public static void WaitForCompletion(this ValueTask task)
    {
        // AsTask consumes the ValueTask, which may be awaited only once, so it must not be used
        // again after this wait.
        using (var t = task.AsTask()) t.WaitForCompletion();
    }

    private static ConfiguredValueTaskAwaitable GetAwaitable(this ValueTask task, bool continueOnCapturedContext) => task.ConfigureAwait(continueOnCapturedContext);

    public static ConfiguredValueTaskAwaitable GetAwaitable(this ValueTask task) => task.GetAwaitable(false);
}
