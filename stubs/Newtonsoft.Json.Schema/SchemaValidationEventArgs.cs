// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;

namespace Newtonsoft.Json.Schema
{
    public delegate void SchemaValidationEventHandler(object sender, SchemaValidationEventArgs e);

    /// <summary>
    /// One place where JSON does not match its schema.
    /// </summary>
    public class ValidationError
    {
        #region Constructors

        internal ValidationError(string message, string path)
        {
            Message = message;
            Path = path;
        }

        #endregion

        #region Properties

        public string Message { get; }

        /// <summary>
        /// The JSON path of the value that does not match, e.g. "#/commands[0].name".
        /// </summary>
        public string Path { get; }

        #endregion
    }

    public class SchemaValidationEventArgs : EventArgs
    {
        #region Constructors

        internal SchemaValidationEventArgs(ValidationError validationError)
        {
            ValidationError = validationError ?? throw new ArgumentNullException(nameof(validationError));
        }

        #endregion

        #region Properties

        public ValidationError ValidationError { get; }

        public string Message => ValidationError.Message;

        #endregion
    }

    public class JSchemaValidationException : JsonException
    {
        #region Constructors

        public JSchemaValidationException(string message, Exception innerException, ValidationError validationError) : base(message, innerException)
        {
            ValidationError = validationError;
        }

        #endregion

        #region Properties

        public ValidationError ValidationError { get; }

        #endregion
    }
}
