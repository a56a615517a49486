using System;
using System.Diagnostics;
using TcHmiSrv.Core.General;

namespace TcHmiSrv.General;

/// <summary>
/// Represents a class that gives access to application specific information.
/// </summary>
public static class TcHmiApplication
{
    /// <summary>
    /// The object that is used to synchronize the initialization.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly object s_initLock = new();

    /// <summary>
    /// The host that is used to initialize the TwinCAT HMI server extension.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static ITcHmiSrvExtHost? s_host = null;

    /// <summary>
    /// The context that is used to initialize the TwinCAT HMI server extension.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static Context? s_context = null;

    /// <summary>
    /// Gets the host.
    /// </summary>
    public static ITcHmiSrvExtHost Host => s_host!;

    /// <summary>
    /// Gets the context.
    /// </summary>
    public static Context Context => new(s_context!);

    /// <summary>
    /// Initializes the class.
    /// </summary>
    /// <param name="host">The host that is used to initialize the TwinCAT HMI server extension.</param>
    /// <param name="context">The context that is used to initialize the TwinCAT HMI server extension.</param>
    /// <exception cref="ArgumentNullException"><paramref name="host"/> is <c>null</c>.-or- <paramref name="context"/> is <c>null</c>.</exception>
    /// <exception cref="InvalidOperationException">The host that is used to initialize the TwinCAT HMI server extension has already been set.-or- The context that is used to initialize the TwinCAT HMI server extension has already been set.</exception>
    internal static void Init(ITcHmiSrvExtHost host, Context context)
    {
        if (host is null) throw new ArgumentNullException(nameof(host));
        if (context is null) throw new ArgumentNullException(nameof(context));

        lock (s_initLock)
        {
            // Initialization happens once per process; a second call throws even when passed the
            // same host and context.
            if (s_host is not null)
            {
                throw new InvalidOperationException("The host that is used to initialize the TwinCAT HMI server extension has already been set.");
            }
            if (s_context != null)
            {
                throw new InvalidOperationException("The context that is used to initialize the TwinCAT HMI server extension has already been set.");
            }

            s_host     = host;
            // Host and Context return null-forgiven fields, so reading them before Init yields
            // null despite the non-nullable types.
            s_context = context;
        }
    }
}
