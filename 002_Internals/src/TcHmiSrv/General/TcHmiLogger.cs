using System;
using System.Globalization;
using TcHmiSrv.Core.General;

namespace TcHmiSrv.General;

/// <summary>
/// Class that provides methods for sending an error message to the logger.
/// </summary>
public static class TcHmiLogger
{
    /// <summary>
    /// Sends an error message to the logger.
    /// </summary>
    /// <param name="host">The <see cref="ITcHmiSrvExtHost"/> of the TwinCAT HMI server extension.</param>
    /// <param name="context">The context of the request.</param>
    /// <param name="severity">The severity of the message.</param>
    /// <param name="name">The name of the message.</param>
    /// <param name="parameters">The parameters of the message.</param>
    /// <returns>An error value.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="host"/> is <c>null</c>.-or-
    /// <paramref name="context"/> is <c>null</c>.-or-
    /// <paramref name="parameters"/> is <c>null</c>.
    /// </exception>
    public static ErrorValue Send(ITcHmiSrvExtHost host, ref Context context, Severity severity, string name, params string[] parameters)
    {
        if (host is null) throw new ArgumentNullException(nameof(host));
        if (context is null) throw new ArgumentNullException(nameof(context));
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));
        // An empty name is also rejected, and it is reported as ArgumentNullException.
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

        var message = new Message(context, severity, name);

        var collection = message.Parameters;
        var index = 0;

        foreach (var parameter in parameters)
        {
            // Parameters are keyed by their position as invariant strings, so the first becomes
            // "0", the second "1" and so on, letting the message text refer to them by index.
            collection.Add(index.ToString(CultureInfo.InvariantCulture), parameter);
            index++;
        }

        // The context is passed by reference so the host call can update it for the caller.
        return host.send(context, message);
    }

    /// <summary>
    /// Sends an error message to the logger.
    /// </summary>
    /// <param name="context">The context of the request.</param>
    /// <param name="severity">The severity of the message.</param>
    /// <param name="name">The name of the message.</param>
    /// <param name="parameters">The parameters of the message.</param>
    /// <returns>An error value.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="context"/> is <c>null</c>.-or-
    /// <paramref name="parameters"/> is <c>null</c>.-or-
    /// <paramref name="name"/> is <c>null</c>.
    /// </exception>
    public static ErrorValue Send(ref Context context, Severity severity, string name, params string[] parameters)
    {
        return Send(TcHmiApplication.Host, ref context, severity, name, parameters);
    }

    /// <summary>
    /// Sends an error message to the logger.
    /// </summary>
    /// <param name="severity">The severity of the message.</param>
    /// <param name="name">The name of the message.</param>
    /// <param name="parameters">The parameters of the message.</param>
    /// <returns>An error value.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="parameters"/> is <c>null</c>.-or-
    /// <paramref name="name"/> is <c>null</c>.
    /// </exception>
    public static ErrorValue Send(Severity severity, string name, params string[] parameters)
    {
        // A fresh copy of the stored context is taken on each call, so changes the host makes
        // through the reference do not touch the stored one.
        var context = TcHmiApplication.Context;
        return Send(ref context, severity, name, parameters);
    }

    /// <summary>
    /// Localizes a localizable string.
    /// </summary>
    /// <param name="host">The <see cref="ITcHmiSrvExtHost"/> of the TwinCAT HMI server extension.</param>
    /// <param name="context">The context of the request.</param>
    /// <param name="name">The name of the localizable string.</param>
    /// <param name="parameters">The parameters of the localizable string.</param>
    /// <returns>A localized string.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="host"/> is <c>null</c>.-or-
    /// <paramref name="context"/> is <c>null</c>.-or-
    /// <paramref name="parameters"/> is <c>null</c>.-or-
    /// <paramref name="name"/> is <c>null</c>.
    /// </exception>
    public static string Localize(ITcHmiSrvExtHost host, Context context, string name, params string[] parameters)
    {
        if (host is null) throw new ArgumentNullException(nameof(host));
        if (context is null) throw new ArgumentNullException(nameof(context));
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));

        // Only the name and the domain from the context are set; severity is left at its default.
        var message = new Message
        {
            Name   = name,
            Domain = context.Domain
        };

        var collection = message.Parameters;
        var index = 0;

        foreach (var parameter in parameters)
        {
            collection.Add(index.ToString(CultureInfo.InvariantCulture), parameter);
            index++;
        }

        // The cast assumes the host returns a string value.
        return (string)host.localize(context, message);
    }

    /// <summary>
    /// Localizes a localizable string.
    /// </summary>
    /// <param name="context">The context of the request.</param>
    /// <param name="name">The name of the localizable string.</param>
    /// <param name="parameters">The parameters of the localizable string.</param>
    /// <returns>A localized string.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="context"/> is <c>null</c>.-or-
    /// <paramref name="parameters"/> is <c>null</c>.-or-
    /// <paramref name="name"/> is <c>null</c>.
    /// </exception>
    public static string Localize(Context context, string name, params string[] parameters)
    {
        return Localize(TcHmiApplication.Host, context, name, parameters);
    }

    /// <summary>
    /// Localizes a localizable string.
    /// </summary>
    /// <param name="name">The name of the localizable string.</param>
    /// <param name="parameters">The parameters of the localizable string.</param>
    /// <returns>A localized string.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="parameters"/> is <c>null</c>.-or-
    /// <paramref name="name"/> is <c>null</c>.
    /// </exception>
    public static string Localize(string name, params string[] parameters)
    {
        return Localize(TcHmiApplication.Context, name, parameters);
    }
}
