/*
 * Passes an exception to event handlers; it is not checked for null.
 */
using System;

namespace Internals.Events
{
	internal sealed class ErrorEventArgs : EventArgs
    {
		public ErrorEventArgs(Exception exception)
        {
			Exception = exception;
		}

		public Exception Exception { get; }
	}
}
