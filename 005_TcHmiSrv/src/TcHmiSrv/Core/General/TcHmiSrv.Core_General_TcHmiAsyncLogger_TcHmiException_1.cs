using System;
using System.Globalization;
using System.Threading.Tasks;

namespace TcHmiSrv.Core.General
{
    /// <summary>
    /// Provides extension methods for logging messages.
    /// </summary>
    public static class TcHmiAsyncLogger
    {
        /// <summary>
        /// Builds a message whose parameters are keyed by their position as invariant-culture text,
        /// so three parameters get the keys "0", "1" and "2".
        /// </summary>
        private static Message CreateMessage(Context context, Severity severity, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(context, nameof(context));
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(name, nameof(name));
            ArgumentNullExceptionExtensions.ThrowIfNull(parameters, nameof(parameters));

            // The name is checked for null or empty before the message is built.
            Message message = new Message(context, severity, name);

            Core.Value msgParams = message.Parameters;
            int index = 0;
            foreach (string parameter in parameters)
            {
                // The invariant culture keeps the keys as plain digits whatever the current
                // culture is.
                msgParams.Add(index.ToString(CultureInfo.InvariantCulture), parameter);
                index++;
            }

            return message;
        }

        /// <summary>
        /// Sends a message to the <see cref="AsyncHost"/>.
        /// </summary>
        /// <param name="host">An asynchronous host.</param>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">host or context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static ErrorValue Send(ITcHmiSrvExtAsyncHost host, Context context, Severity severity, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));

            // The message is built before the host is called, so a bad argument throws and nothing
            // is sent.
            return host.Send(context, CreateMessage(context, severity, name, parameters));
        }

        /// <summary>
        /// Sends a message to the <see cref="AsyncHost"/>.
        /// </summary>
        /// <param name="host">An asynchronous host.</param>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">host or context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static Task<ErrorValue> SendAsync(ITcHmiSrvExtAsyncHost host, Context context, Severity severity, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));

            return host.SendAsync(context, CreateMessage(context, severity, name, parameters));
        }

        /// <summary>
        /// Sends a message to the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static ErrorValue Send(Context context, Severity severity, string name, params string[] parameters)
        {
            // Uses the host stored by TcHmiApplication.Init. Before Init it is null, and the host
            // check throws.
            return Send(TcHmiApplication.AsyncHost, context, severity, name, parameters);
        }

        /// <summary>
        /// Sends a message to the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static Task<ErrorValue> SendAsync(Context context, Severity severity, string name, params string[] parameters)
        {
            return SendAsync(TcHmiApplication.AsyncHost, context, severity, name, parameters);
        }

        /// <summary>
        /// Sends a message to the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static ErrorValue Send(Severity severity, string name, params string[] parameters)
        {
            // Context is a fresh deep copy on each read. Before Init it is null, so the call
            // throws on the context check.
            Context context = TcHmiApplication.Context;

            return Send(context, severity, name, parameters);
        }

        /// <summary>
        /// Sends a message to the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>
        /// The value representing either the success (value is zero) or
        /// the error (any nonzero value) of the underlying operation.
        /// </returns>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static Task<ErrorValue> SendAsync(Severity severity, string name, params string[] parameters)
        {
            Context context = TcHmiApplication.Context;

            return SendAsync(context, severity, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="AsyncHost"/>.
        /// </summary>
        /// <param name="host">An asynchronous host.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string.</returns>
        /// <exception cref="ArgumentNullException">host or context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        /// <exception cref="ArgumentException"><see cref="Handled"/> is not true.</exception>
        public static string Localize(ITcHmiSrvExtAsyncHost host, Context context, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));

            // Localization always builds the message with Severity.Info, because no severity is
            // passed in.
            return host.Localize(context, CreateMessage(context, Severity.Info, name, parameters));
        }

        /// <summary>
        /// Localizes a string using the <see cref="AsyncHost"/>.
        /// </summary>
        /// <param name="host">An asynchronous host.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string.</returns>
        /// <exception cref="ArgumentNullException">host or context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        /// <exception cref="ArgumentException"><see cref="Handled"/> is not true.</exception>
        public static Task<string> LocalizeAsync(ITcHmiSrvExtAsyncHost host, Context context, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));

            return host.LocalizeAsync(context, CreateMessage(context, Severity.Info, name, parameters));
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string.</returns>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        /// <exception cref="ArgumentException"><see cref="Handled"/> is not true.</exception>
        public static string Localize(Context context, string name, params string[] parameters)
        {
            return Localize(TcHmiApplication.AsyncHost, context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string.</returns>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        /// <exception cref="ArgumentException"><see cref="Handled"/> is not true.</exception>
        public static Task<string> LocalizeAsync(Context context, string name, params string[] parameters)
        {
            return LocalizeAsync(TcHmiApplication.AsyncHost, context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string.</returns>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        /// <exception cref="ArgumentException"><see cref="Handled"/> is not true.</exception>
        public static string Localize(string name, params string[] parameters)
        {
            Context context = TcHmiApplication.Context;

            return Localize(context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string.</returns>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        /// <exception cref="ArgumentException"><see cref="Handled"/> is not true.</exception>
        public static Task<string> LocalizeAsync(string name, params string[] parameters)
        {
            Context context = TcHmiApplication.Context;

            return LocalizeAsync(context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="AsyncHost"/>.
        /// </summary>
        /// <param name="host">An asynchronous host.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string if <see cref="Handled"/> is true; otherwise, an empty string ("").</returns>
        /// <exception cref="ArgumentNullException">host or context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static string TryLocalize(ITcHmiSrvExtAsyncHost host, Context context, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));

            // The host decides what comes back when the message is not handled.
            return host.TryLocalize(context, CreateMessage(context, Severity.Info, name, parameters));
        }

        /// <summary>
        /// Localizes a string using the <see cref="AsyncHost"/>.
        /// </summary>
        /// <param name="host">An asynchronous host.</param>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string if <see cref="Handled"/> is true; otherwise, an empty string ("").</returns>
        /// <exception cref="ArgumentNullException">host or context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static Task<string> TryLocalizeAsync(ITcHmiSrvExtAsyncHost host, Context context, string name, params string[] parameters)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));

            return host.TryLocalizeAsync(context, CreateMessage(context, Severity.Info, name, parameters));
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string if <see cref="Handled"/> is true; otherwise, an empty string ("").</returns>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static string TryLocalize(Context context, string name, params string[] parameters)
        {
            return TryLocalize(TcHmiApplication.AsyncHost, context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string if <see cref="Handled"/> is true; otherwise, an empty string ("").</returns>
        /// <exception cref="ArgumentNullException">context is null.</exception>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static Task<string> TryLocalizeAsync(Context context, string name, params string[] parameters)
        {
            return TryLocalizeAsync(TcHmiApplication.AsyncHost, context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string if <see cref="Handled"/> is true; otherwise, an empty string ("").</returns>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static string TryLocalize(string name, params string[] parameters)
        {
            Context context = TcHmiApplication.Context;

            return TryLocalize(context, name, parameters);
        }

        /// <summary>
        /// Localizes a string using the <see cref="TcHmiApplication.AsyncHost"/>.
        /// </summary>
        /// <param name="name">The name of the message.</param>
        /// <param name="parameters">The parameters of the message.</param>
        /// <returns>The localized string if <see cref="Handled"/> is true; otherwise, an empty string ("").</returns>
        /// <exception cref="ArgumentNullException">name is null or empty.</exception>
        /// <exception cref="ArgumentNullException">parameters is null.</exception>
        /// <exception cref="ArgumentNullException">A value of parameters is null.</exception>
        public static Task<string> TryLocalizeAsync(string name, params string[] parameters)
        {
            Context context = TcHmiApplication.Context;

            return TryLocalizeAsync(context, name, parameters);
        }
    }
}
