using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TcHmiSrv.Core.General
{
    /// <summary>
    /// Provides context information about the TwinCAT HMI server extension.
    /// </summary>
    public static class TcHmiApplication
    {
        /// <summary>
        /// Gets the asynchronous host with which the TwinCAT HMI server extension interacts.
        /// </summary>
        /// <value>
        /// The asynchronous host with which the TwinCAT HMI server interacts.
        /// </value>
        public static ITcHmiSrvExtAsyncHost AsyncHost => s_host;

        /// <summary>
        /// Gets the debug-based asynchronous host with which the TwinCAT HMI server extension interacts.
        /// </summary>
        /// <value>
        /// The debug-based asynchronous host with which the TwinCAT HMI server interacts.
        /// </value>
        public static ITcHmiSrvExtAsyncDebugHost AsyncDebugHost => s_host;

        /// <summary>
        /// Gets the timeout-based asynchronous host with which the TwinCAT HMI server extension interacts.
        /// </summary>
        /// <value>
        /// The timeout-based asynchronous host with which the TwinCAT HMI server interacts.
        /// </value>
        public static ITcHmiSrvExtAsyncTimeoutHost AsyncTimeoutHost => s_host;

        /// <summary>
        /// Gets the host as the obsolete synchronous host, used by <see cref="TcHmiLogger"/>.
        /// </summary>
        /// <value>
        /// The host, or <see langword="null"/> if it does not implement <see cref="ITcHmiSrvExtHost"/>.
        /// </value>
        [Obsolete("TcHmiApplication.Host is obsolete. Use TcHmiApplication.AsyncHost instead.")]
        public static ITcHmiSrvExtHost Host => s_host as ITcHmiSrvExtHost;

        /// <summary>
        /// Gets a deep copy of the context of the TwinCAT HMI server extension.
        /// </summary>
        /// <value>
        /// The context of the TwinCAT HMI server extension.
        /// </value>
        public static Context Context => s_context?.DeepCopy();

        /// <summary>
        /// Gets a deep copy of the settings of the TwinCAT HMI server extension.
        /// </summary>
        /// <value>
        /// The settings of the TwinCAT HMI server extension.
        /// </value>
        public static Core.Value Settings => s_settings.DeepCopy();

        /// <summary>
        /// Gets or sets a value indicating whether the TwinCAT HMI server extension
        /// automatically registers listener callbacks based on attributes.
        /// </summary>
        /// <value>
        /// true if the TwinCAT HMI server extension automatically registers listener
        /// callbacks based on attributes; otherwise false if no listener callbacks are 
        /// automatically registered.
        /// The default value is true.
        /// </value>
        public static bool AutoRegisterListeners { get; set; } = true;

        /// <summary>
        /// Gets the path of the assembly that contains the TwinCAT HMI server extension.
        /// </summary>
        /// <value>
        /// The path of the assembly that contains the TwinCAT HMI server extension.
        /// </value>
        public static string Path
        {
            get => s_path;
            // The path can be set only once. A later set throws, unless the stored path is still
            // null or empty.
            internal set
            {
                ArgumentNullExceptionExtensions.ThrowIfNull(value, nameof(value));

                // The check and the write share one lock, so two concurrent setters cannot both
                // succeed.
                lock (s_pathLock)
                {
                    if (!string.IsNullOrEmpty(s_path))
                    {
                        throw new InvalidOperationException("The path of the assembly that contains the TwinCAT HMI server extension has already been set.");
                    }

                    s_path = value;
                }
            }
        }

        /// <summary>
        /// Both arguments must be non-null. With None, empty elements are kept, so "a::::b" gives
        /// "a", "", "b".
        /// </summary>
        private static string[] Split(string path, string[] separators, StringSplitOptions options)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(path, nameof(path));
            ArgumentNullExceptionExtensions.ThrowIfNull(separators, nameof(separators));

            return path.Split(separators, options);
        }

        /// <summary>
        /// Path element separator.
        /// </summary>
        public const string PathElementSeparator = "::";

        /// <summary>
        /// Splits a path by the element separator.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="options">The string split options.</param>
        /// <returns>The separated path.</returns>
        public static string[] SplitPath(string path, StringSplitOptions options)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(path, nameof(path));
            // This uses only "::", so "a[0]" stays one element. SplitSymbolPath gives "a", "0",
            // "".
            return Split(path, s_pathElementSeparators, options);
        }

        /// <summary>
        /// Splits a path by the element separator using <see cref="StringSplitOptions.None"/>.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The separated path.</returns>
        public static string[] SplitPath(string path)
        {
            return SplitPath(path, StringSplitOptions.None);
        }

        /// <summary>
        /// Symbol path element separators.
        /// </summary>
        public static readonly string[] SymbolPathElementSeparators =
        {
            PathElementSeparator, "[", "]"
        };

        /// <summary>
        /// Splits a symbol path by symbol path element separators.
        /// </summary>
        /// <param name="path">The symbol path.</param>
        /// <param name="options">The string split options.</param>
        /// <returns>The separated symbol path.</returns>
        public static string[] SplitSymbolPath(string path, StringSplitOptions options)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(path, nameof(path));
            return Split(path, SymbolPathElementSeparators, options);
        }

        /// <summary>
        /// Splits a symbol path by symbol path element separators using <see cref="StringSplitOptions.None"/>.
        /// </summary>
        /// <param name="path">The symbol path.</param>
        /// <returns>The separated symbol path.</returns>
        public static string[] SplitSymbolPath(string path)
        {
            return SplitSymbolPath(path, StringSplitOptions.None);
        }

        /// <summary>
        /// Concatenates the specified elements using the path element separator.
        /// </summary>
        /// <param name="elements">The elements to concatenate.</param>
        /// <returns>The path.</returns>
        public static string JoinPath(params object[] elements)
        {
            // Null elements become empty strings, so JoinPath("a", null, 3) gives "a::::3".
            return string.Join(PathElementSeparator, elements);
        }

        /// <summary>
        /// Concatenates the specified elements using the path element separator.
        /// </summary>
        /// <param name="elements">The elements to concatenate.</param>
        /// <returns>The path.</returns>
        public static string JoinPath(params string[] elements)
        {
            return string.Join(PathElementSeparator, elements);
        }

        /// <summary>
        /// Concatenates the specified elements using the path element separator.
        /// </summary>
        /// <param name="elements">The elements to concatenate.</param>
        /// <returns>The path.</returns>
        public static string JoinPath(IEnumerable<string> elements)
        {
            return string.Join(PathElementSeparator, elements);
        }

        /// <summary>
        /// Concatenates the specified elements using the path element separator.
        /// </summary>
        /// <typeparam name="T">The type of the elements to concatenate.</typeparam>
        /// <param name="elements">The elements to concatenate.</param>
        /// <returns>The path.</returns>
        [Obsolete("TcHmiApplication.JoinPath<T>(IEnumerable<string>) is obsolete. Use TcHmiApplication.JoinPath(IEnumerable<string>) instead.", true)]
        public static string JoinPath<T>(IEnumerable<string> elements)
        {
            return string.Join(PathElementSeparator, elements);
        }

        /// <summary>
        /// Concatenates the specified elements using the path element separator.
        /// </summary>
        /// <typeparam name="T">The type of the elements to concatenate.</typeparam>
        /// <param name="elements">The elements to concatenate.</param>
        /// <returns>The path.</returns>
        public static string JoinPath<T>(IEnumerable<T> elements)
        {
            // Each element is turned into text with ToString, so JoinPath(new[] { 1, 2 }) gives
            // "1::2".
            return string.Join(PathElementSeparator, elements);
        }

        /// <summary>
        /// Can run only once. Every argument must be non-null, and a second call throws even with
        /// equal arguments.
        /// </summary>
        internal static void Init(ITcHmiSrvExtMultiHost host, Context context, Core.Value settings)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(host, nameof(host));
            ArgumentNullExceptionExtensions.ThrowIfNull(context, nameof(context));
            ArgumentNullExceptionExtensions.ThrowIfNull(settings, nameof(settings));

            // All three fields are checked before any is written, so a failing call leaves the
            // state unchanged.
            lock (s_initLock)
            {
                if (s_host != null)
                {
                    throw new InvalidOperationException("The host that is used to initialize the TwinCAT HMI server extension has already been set.");
                }
                if (s_context != null)
                {
                    throw new InvalidOperationException("The context that is used to initialize the TwinCAT HMI server extension has already been set.");
                }
                if (s_settings != null)
                {
                    throw new InvalidOperationException("The settings that is used to initialize the TwinCAT HMI server extension have already been set.");
                }

                // Context and Settings hand out deep copies, so callers never get these stored
                // instances.
                s_host = host;
                s_context = context;
                s_settings = settings;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object s_initLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string[] s_pathElementSeparators =
        {
            PathElementSeparator
        };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object s_pathLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ITcHmiSrvExtMultiHost s_host;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Core.Value s_settings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static string s_path;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Context s_context;
    }
}
