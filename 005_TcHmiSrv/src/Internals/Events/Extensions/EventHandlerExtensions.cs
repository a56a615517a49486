using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Internals.Synchronization.Tasks.Extensions;
using System;
using System.Diagnostics;

namespace Internals.Events.Extensions
{
	/// <summary>
	/// Denote extension methods to execute event handlers.
	/// </summary>
	internal static class EventHandlerExtensions
	{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly TaskFactory s_taskFactory = Task.Factory;

        /// <summary>
        /// Calls the event handler delegates concurrently.
        /// </summary>
        /// <typeparam name="TEventArgs">Type of the <see cref="EventArgs" />.</typeparam>
        /// <param name="handler">Event handler delegate.</param>
        /// <param name="sender">Object that calls the event.</param>
        /// <param name="e">Arguments that passed in to <paramref name="handler" /> informing information about the event.</param>
        /// <returns>Task that awaits the processing of the event.</returns>
        public static async Task InvokeAsync<TEventArgs>(this Func<object, TEventArgs, Task> handler, object sender, TEventArgs e)
		{
			if (handler != null)
			{
				var delegates = handler.GetInvocationList();
				var listExceptionTasks = new List<Task>(delegates.Length);

				foreach (var @delegate in delegates)
				{
					try
                    {
                        // LongRunning gives each handler its own thread so blocking handlers do
                        // not starve the pool.
                        var task = s_taskFactory.StartNew(
                            () => ((Func<object, TEventArgs, Task>)@delegate).Invoke(sender, e),
                            CancellationToken.None,
                            TaskCreationOptions.LongRunning,
                            TaskScheduler.Default);

						// Unwrap waits for the handler's returned Task, not just for its start.
						listExceptionTasks.Add(task.Unwrap());
					}
					catch (Exception exc)
					{
						// A failure to schedule becomes a faulted task so WhenAll still reports it
						// alongside the others.
						listExceptionTasks.Add(Task.FromException(exc));
					}
				}

				// Completes after all handlers; the exceptions of all failing handlers surface
				// together.
				await Task.WhenAll(listExceptionTasks).GetAwaitable();
			}
		}

		/// <summary>
		/// Calls the event handler delegates sequentially until the first result is returned.
		/// </summary>
		/// <typeparam name="TEventArgs">Type of the <see cref="EventArgs" />.</typeparam>
		/// <typeparam name="TResult">Type of <paramref name="eventHandler"/>'s return value.</typeparam>
		/// <param name="eventHandler">Event handler delegate.</param>
		/// <param name="sender">Object that calls the event.</param>
		/// <param name="e">Arguments that passed in to <paramref name="eventHandler" /> informing information about the event.</param>
		/// <returns>The first returned value.</returns>
		public static TResult Return<TEventArgs, TResult>(this Func<object, TEventArgs, TResult> eventHandler, object sender, TEventArgs e) where TResult : class
		{
			if (eventHandler != null)
			{
				var delegates = eventHandler.GetInvocationList();

				foreach (var @delegate in delegates)
				{
					var result = ((Func<object, TEventArgs, TResult>)@delegate).Invoke(sender, e);

					if (result != null)
						return result;
				}
			}

			return default;
		}

		/// <summary>
		/// Calls the event handler delegates sequentially until the first result is returned.
		/// </summary>
		/// <typeparam name="TEventArgs">Type of the <see cref="EventArgs" />.</typeparam>
		/// <typeparam name="TResult">Type of <paramref name="eventHandler"/>'s return value.</typeparam>
		/// <param name="eventHandler">Event handler delegate.</param>
		/// <param name="sender">Object that calls the event.</param>
		/// <param name="e">Arguments that passed in to <paramref name="eventHandler" /> informing information about the event.</param>
		/// <returns>The first returned value.</returns>
		public static TResult Return<TEventArgs, TResult>(this Func<object, TEventArgs, TResult?> eventHandler, object sender, TEventArgs e) where TResult : struct
		{
			if (eventHandler != null)
			{
				var delegates = eventHandler.GetInvocationList();

				foreach (var @delegate in delegates)
				{
					var result = ((Func<object, TEventArgs, TResult?>)@delegate).Invoke(sender, e);

					if (result.HasValue)
						return result.Value;
				}
			}

			return default;
		}
	}
}
