/*
 * Carries an exception to event handlers; a null exception is stored unchanged.
 */
using System;

namespace Internals.Events
{
    internal class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
