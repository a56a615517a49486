using System;

namespace TcHmiSrv.Core.General
{
    /// <summary>
    /// Provides information about the runtime occurrence of TwinCAT HMI server
    /// extension-related errors.
    /// </summary>
    public class TcHmiException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TcHmiException"/> class
        /// with a specified error Message and underlying operation result.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="result">
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </param>
        public TcHmiException(string message, ErrorValue result)
            : base(message)
        {
            // The result is kept as given; a zero (success) value is not rejected.
            Result = result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcHmiException"/> class
        /// with a specified underlying operation result.
        /// </summary>
        /// <param name="result">
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </param>
        public TcHmiException(ErrorValue result)
        {
            // No message is passed, so the base Exception supplies its default text.
            Result = result;
        }

        /// <summary>
        /// Gets the value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </summary>
        /// <value>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </value>
        public ErrorValue Result { get; }

        /// <summary>
        /// Gets the error Message with the underlying operation result, and the current stack trace.
        /// </summary>
        /// <value>
        /// The error Message with the underlying operation result, and the current stack trace.
        /// </value>
        /// <remarks>
        /// The error Message is concatenated by the current error Message, underlying
        /// operation result, and the current stack trace.
        /// </remarks>
        public override string Message => base.Message + Environment.NewLine +
                                          "Result: " + Result + Environment.NewLine +
                                          "Stack: " + StackTrace;
    }
}
