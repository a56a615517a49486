namespace TcHmiSrv.Core.General
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;

	/// <summary>
	/// The <see cref="TcHmiLogger"/> class provides a wrapper to the Logging Service of the TwinCAT HMI Server.
	/// </summary>
	/// <remarks>
	/// The messages sent by the <see cref="TcHmiLogger"/> are also written to the HMI's client log (TcHmiClientLog).
	/// </remarks>
	[Obsolete("TcHmiLogger is obsolete. Use TcHmiAsyncLogger instead.")]
	public static class TcHmiLogger
	{
		/// <summary>
		/// Sends a <see cref="Message"/> with the specified name to the TwinCAT HMI Server Log Service using the provided context.
		/// </summary>
		/// <param name="host">The TwinCAT HMI Extension Host.</param>
		/// <param name="context">The context of the source. Usually this is the received context of a command.</param>
		/// <param name="severity">Severity of the log entry.</param>
		/// <param name="name">The name of the message.</param>
		/// <param name="parameters">The parameters of the message.</param>
		public static ErrorValue Send(ITcHmiSrvExtHost host, ref Context context, Severity severity, string name, params string[] parameters)
		{
			host.ThrowIfNull();
			context.ThrowIfNull();
			parameters.ThrowIfNull();
			// Every argument is checked before the message is built, so a null or empty argument
			// throws before anything is sent. An empty parameter array is allowed and sends a
			// message with no parameters.
			name.ThrowIfNullOrEmpty();
#pragma warning disable CS0618 // Type or member is obsolete
			Message message = new Message(context, severity, name);

			Value msgParams = message.Parameters;
			int paramIndex = 0;
			foreach (var parameter in parameters)
			{
				// Parameters are keyed by their zero-based position as invariant-culture strings,
				// so "a", "b" become keys "0" and "1"; message texts refer to them by these
				// numbers, and invariant culture keeps the keys plain digits whatever the thread
				// culture is.
				msgParams.Add(paramIndex.ToString(CultureInfo.InvariantCulture), parameter);
				paramIndex++;
			}

			// The context is passed by reference, so the host may change the caller's context.
			return host.Send(ref context, message);
#pragma warning restore CS0618 // Type or member is obsolete
		}

		/// <summary>
		/// Sends a <see cref="Message"/> with the specified name to the TwinCAT HMI Server Log Service using the provided context.
		/// </summary>
		/// <param name="context">The context of the source. Usually this is the received context of a command.</param>
		/// <param name="severity">Severity of the log entry.</param>
		/// <param name="name">The name of the message.</param>
		/// <param name="parameters">The parameters of the message.</param>
		public static ErrorValue Send(ref Context context, Severity severity, string name, params string[] parameters)
		{
			// Uses the host of the running application, so the extension must be set up before
			// this overload is called.
			return Send(TcHmiApplication.Host, ref context, severity, name, parameters);
		}

		/// <summary>
		/// Sends a <see cref="Message"/> with the specified name to the TwinCAT HMI Server Log Service using the current context  <see cref="TcHmiApplication.Context"/>.
		/// </summary>
		/// <param name="severity">Severity of the log entry.</param>
		/// <param name="name">The name of the message.</param>
		/// <param name="parameters">The parameters of the message.</param>
		public static ErrorValue Send(Severity severity, string name, params string[] parameters)
		{
			// The current application context is copied into a local so it can be passed by
			// reference; anything the host writes back through the reference changes only this
			// copy, not TcHmiApplication.Context.
			Context context = TcHmiApplication.Context;
			return Send(ref context, severity, name, parameters);
		}

		/// <summary>
		/// Localizes the specified <see cref="ILocalizable"/> using the provided context.
		/// </summary>
		/// <param name="host">The TwinCAT HMI Server Extension host.</param>
		/// <param name="context">The context of the source. Usually this is the received context of a command.</param>
		/// <param name="name">The name of the message.</param>
		/// <param name="parameters">The parameters of the message.</param>
		/// <returns>Returns the localized value.</returns>
		public static string Localize(ITcHmiSrvExtHost host, Context context, string name, params string[] parameters)
		{
			host.ThrowIfNull();
			context.ThrowIfNull();
			name.ThrowIfNullOrEmpty();
			parameters.ThrowIfNull();

#pragma warning disable CS0618 // Type or member is obsolete
			// Only name and domain are set here, with the domain taken from the context, because
			// the message is only looked up for its localized text and is never sent to the log.
			Message message = new Message()
			{
				Name = name,
				Domain = context.Domain,
			};

			Value msgParams = message.Parameters;
			int paramIndex = 0;
			foreach (var parameter in parameters)
			{
				// Same numbering as in Send: the first parameter is key "0", the second "1", so
				// the same parameters fill the same placeholders when sending and when localizing.
				msgParams.Add(paramIndex.ToString(CultureInfo.InvariantCulture), parameter);
				paramIndex++;
			}

			return host.Localize(context, message);
#pragma warning restore CS0618 // Type or member is obsolete
		}

		/// <summary>
		/// Localizes the specified <see cref="ILocalizable"/> using the provided context.
		/// </summary>
		/// <param name="context">The context of the source. Usually this is the received context of a command.</param>
		/// <param name="name">The name of the message.</param>
		/// <param name="parameters">The parameters of the message.</param>
		/// <returns>Returns the localized value.</returns>
		public static string Localize(Context context, string name, params string[] parameters)
		{
			return Localize(TcHmiApplication.Host, context, name, parameters);
		}

		/// <summary>
		/// Localizes the specified <see cref="ILocalizable"/> using the current context <see cref="TcHmiApplication.Context"/>.
		/// </summary>
		/// <param name="name">The name of the message.</param>
		/// <param name="parameters">The parameters of the message.</param>
		/// <returns>Returns the localized value.</returns>
		public static string Localize(string name, params string[] parameters)
		{
			return Localize(TcHmiApplication.Context, name, parameters);
		}
	}
}
