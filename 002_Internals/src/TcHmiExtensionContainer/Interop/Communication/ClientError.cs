/*
 * Carries an error record in an ErrorData struct: code, message, reason, domain, position and
 * nested errors. Create also builds such records from exceptions. It walks the exception tree
 * recursively, and each level's children become the nested ErrorData list. The Errors property
 * turns that list back into wrappers when it is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Internals.Collections.Generic.Extensions;

using TcHmiExtensionContainer.Interop.Communication.Data;

namespace TcHmiExtensionContainer.Interop.Communication
{
    public sealed class ClientError
    {
        public const Int32 NoError = 0;

        private ClientError(Int32 code, String message, String reason, String domain, string position, IEnumerable<ClientError> errors)
        {
            ErrorData = new ErrorData()
            {
                _code = code,
                _message = message,
                _reason = reason,
                _domain = domain,
                _position = position,
                _errors = errors?.Convert(input => input.ErrorData)
            };
        }

        internal ClientError(ErrorData data)
        {
            ErrorData = data;
        }

        internal ErrorData ErrorData { get; }

        public Int32 Code => ErrorData._code;

        public String Message => ErrorData._message;

        public String Reason => ErrorData._reason;

        public String Domain => ErrorData._domain;

        public String Position => ErrorData._position;

        /// <summary>
        /// Iterator: it yields nothing when no nested errors are stored, and each enumeration
        /// creates new wrappers.
        /// </summary>
        public IEnumerable<ClientError> Errors
        {
            get
            {
                var value = ErrorData._errors;
                if (value != null)
                    foreach (var item in value)
                        yield return new ClientError(item);
            }
        }

        /// <summary>
        /// An AggregateException contributes every inner exception as a child; any other exception
        /// contributes at most its single InnerException. A given code overrides HResult at every
        /// level: code 7 on an aggregate of two exceptions yields three errors, all with code 7. A
        /// null code keeps each exception's own HResult. The stack trace becomes Position, and
        /// Reason stays null.
        /// </summary>
        public static ClientError Create(Exception exception, Int32? code, String domain)
        {
            if (exception == null)
                return null;

            IEnumerable<ClientError> innerError = null;

            if (exception is AggregateException aggregateException)
            {
                var innerExceptions = aggregateException.InnerExceptions;
                if (innerExceptions != null)
                    innerError = innerExceptions.Convert(innerException => Create(innerException, code, domain));
            }
            else
            {
                var innerException = exception.InnerException;
                if (innerException != null)
                    innerError = new[] { Create(innerException, code, domain) };
            }

            return new ClientError(code ?? exception.HResult, exception.Message, null, domain, exception.StackTrace, innerError);
        }
    }
}
