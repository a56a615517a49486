/*
 * Blocking-wait and ConfigureAwait(false) helpers for ValueTask. WaitForCompletion converts the
 * value task with AsTask, which consumes it, so the value task must not be awaited again. It then
 * waits without a timeout through the Task helper and disposes the task.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Internals.Synchronization.Tasks.Extensions
{
    internal static class ValueTaskExtensions
    {
        #region Methods

        public static void WaitForCompletion(this ValueTask task)
        {
            using (var internalTask = task.AsTask())
            {
                internalTask.WaitForCompletion();
            }
        }

        private static ConfiguredValueTaskAwaitable GetAwaitable(this ValueTask task, bool continueOnCapturedContext)
        {
            return task.ConfigureAwait(continueOnCapturedContext);
        }

        public static ConfiguredValueTaskAwaitable GetAwaitable(this ValueTask task)
        {
            return task.GetAwaitable(false);
        }

        #endregion Methods
    }
}
