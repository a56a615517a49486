/*
 * Runs an extension in a separate application domain after choosing where its API assemblies come
 * from. Main hands the parsed arguments to RunApplication, which can first route console output
 * into a per-process file through two OutputWriter instances. InvokeEntryPoint loads the extension
 * for inspection only, picks an API folder and a framework folder, and stores both in static
 * fields that the reflection-only resolve handler reads. It then starts the interop entry assembly
 * from that framework folder in a new domain, where AppDomainProxy resolves references. Errors
 * become exit codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Internals.DotNet;
using Internals.Standard.Extensions;

namespace TcHmiExtensionContainer
{
    /// <summary>
    /// Provides the startup entry point for the extension container.
    /// </summary>
    public static class Program
    {
        // constants
        private const int ExitSuccess = 0;
        /// <summary>
        /// Key of the command-line argument that holds the extension assembly's path; it also names
        /// the redirect file.
        /// </summary>
        private const string ArgumentIdentifierAssemblyPath = "assembly-path";
        private const string AssemblyNameNetStandard = "netstandard";
        private const string AssemblyNameTcHmiSrvExtNet = "TcHmiSrvExtNet";
        private const string AssemblyNameTcHmiSrvExtNetDynamicSymbols = "TcHmiSrvExtNet.DynamicSymbols";
        private const string AssemblyNameTcHmiSrvExtNetManagement = "TcHmiSrvExtNet.Management";
        private const string AssemblyNameTcHmiSrvExtNetCore = "TcHmiSrvExtNet.Core";
        private const string AssemblyNameTcHmiExtensionContainer = "TcHmiExtensionContainer";
        private const string AssemblyNameTcHmiExtensionContainerInterop = "TcHmiExtensionContainer.Interop";
        private const string FileExtensionDynamicLinkLibrary = ".dll";
        /// <summary>
        /// Framework folder name tried under the API directory when legacy assemblies must be
        /// resolved before the real target framework folder is known.
        /// </summary>
        private const string GeneralTargetFrameworkPattern = "net48";
        /// <summary>
        /// Joins version digits ("48" becomes "4.8") and also joins the parts of the redirect file
        /// name.
        /// </summary>
        private const char VersionSeparatorCharacter = '.';

        // types
        private sealed class ApiVersionComparer : Comparer<Version>
        {
            // members
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly Comparer<Version> s_versionComparer = Comparer<Version>.Default;

            // constructors
            private ApiVersionComparer()
            {
            }

            // properties
            public static Comparer<Version> Default { get; } = new ApiVersionComparer();

            // methods
            private static Version CreateApiVersion(Version version) => version is null ? null : new Version(version.Major, version.Minor);

            public override int Compare(Version x, Version y) => s_versionComparer.Compare(CreateApiVersion(x), CreateApiVersion(y));
        }

        /// <summary>
        /// Console redirection target that tags each message with a level prefix and writes it to a
        /// shared writer. Constructing it replaces Console.Error or Console.Out, and disposing it
        /// puts the previous writer back.
        /// </summary>
        private sealed class OutputWriter : TextWriter
        {
            // constants
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const string Space = " ";

            // members
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly string[] s_prefixes = new string[] { "[DD]", "[VV]", "[II]", "[WW]", "[EE]", "[CC]", "[EC]" };

            /// <summary>
            /// Console writer captured before replacement and restored on dispose.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TextWriter _console;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _error;

            /// <summary>
            /// Default tag used when a message carries none of the known tags: [EE] for the error
            /// writer and [II] for the output writer.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _prefix;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TextWriter _writer;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;

            /// <summary>
            /// Guards _isDisposed, so repeated or concurrent Dispose calls restore the console
            /// writer only once.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();

            // constructors
            public OutputWriter(TextWriter writer, bool error)
            {
                _writer = writer ?? throw new ArgumentNullException(nameof(writer));
                _error = error;

                if (_error)
                {
                    _console = Console.Error;
                    _prefix = "[EE]";
                    // The instance becomes the process-wide writer as soon as it is constructed.
                    // When two instances are nested and then disposed in reverse order, the
                    // console returns to its original writer.
                    Console.SetError(this);
                }
                else
                {
                    _console = Console.Out;
                    _prefix = "[II]";
                    Console.SetOut(this);
                }
            }

            // properties
            public override Encoding Encoding => _writer.Encoding;

            /// <summary>
            /// Returns the known tag that the text starts with, followed by a space, or null.
            /// "[WW]x" has no space after the tag, so it gets no match.
            /// </summary>
            private static string GetPrefix(string value)
            {
                foreach (string prefix in s_prefixes)
                {
                    if (value.StartsWith(prefix + Space, StringComparison.Ordinal))
                    {
                        return prefix;
                    }
                }

                return null;
            }

            /// <summary>
            /// Appends the tag after the text and ends the line, so "[WW] disk low" becomes "[WW]
            /// disk low [WW]" plus a newline.
            /// </summary>
            private static string CreateMessage(string value, string prefix) => $"{value} {prefix}{Environment.NewLine}";

            private string CreateMessage(string value)
            {
                // Text that is empty or exactly equal to NewLine yields null, and the Write
                // methods then write nothing.
                if (string.IsNullOrEmpty(value) || string.Equals(value, NewLine))
                {
                    return null;
                }

                string prefix = GetPrefix(value);

                if (prefix != null)
                {
                    return CreateMessage(value, prefix);
                }
                else
                {
                    // Untagged text gets the default tag on both sides: "hello" on the output
                    // writer becomes "[II] hello [II]" plus a newline.
                    return _prefix + Space + CreateMessage(value, _prefix);
                }
            }

            /// <summary>
            /// A single character becomes its own tagged line, because every Write overload funnels
            /// into Write(string).
            /// </summary>
            public override void Write(char value)
            {
                Write(value.ToString());
            }

            public override void Write(char[] buffer)
            {
                Write(new string(buffer));
            }

            public override void Write(char[] buffer, int index, int count)
            {
                Write(new string(buffer, index, count));
            }

            public override void Write(string value)
            {
                string message = CreateMessage(value);

                if (message != null)
                {
                    // The whole formatted message goes to the shared writer in one call. Under
                    // TextWriter.Synchronized, this keeps messages from the two writers from
                    // interleaving.
                    _writer.Write(message);
                }
            }

            public override Task WriteAsync(char value)
            {
                return WriteAsync(value.ToString());
            }

            public override Task WriteAsync(char[] buffer, int index, int count)
            {
                return WriteAsync(new string(buffer, index, count));
            }

            public override Task WriteAsync(string value)
            {
                string message = CreateMessage(value);

                if (message != null)
                {
                    return _writer.WriteAsync(message);
                }

                // Filtered-out text yields an already completed task and never reaches the
                // underlying writer.
                return Task.CompletedTask;
            }

            /// <summary>
            /// Bare line breaks are swallowed, because each written message already ends with its
            /// own newline from CreateMessage.
            /// </summary>
            public override void WriteLine()
            {
            }

            public override Task WriteLineAsync()
            {
                return Task.CompletedTask;
            }

            public override Task WriteLineAsync(char value)
            {
                return WriteLineAsync(value.ToString());
            }

            public override Task WriteLineAsync(char[] buffer, int index, int count)
            {
                return WriteLineAsync(new string(buffer, index, count));
            }

            public override Task WriteLineAsync(string value)
            {
                string message = CreateMessage(value);

                if (message != null)
                {
                    return WriteLineAsync();
                }

                return Task.CompletedTask;
            }

            /// <summary>
            /// Restores the console writer captured in the constructor. The shared _writer is left
            /// open because RunApplication owns and disposes it.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                lock (_isDisposedLock)
                {
                    if (!_isDisposed)
                    {
                        if (_error)
                        {
                            Console.SetError(_console);
                        }
                        else
                        {
                            Console.SetOut(_console);
                        }

                        _isDisposed = true;

                        base.Dispose(disposing);
                    }
                }
            }
        }

        /// <summary>
        /// Constructed inside the extension's application domain through
        /// CreateInstanceFromAndUnwrap. Static fields are initialized per domain, so
        /// AppDomain.CurrentDomain here is the child domain, not the host's.
        /// </summary>
        private sealed class AppDomainProxy : MarshalByRefObject
        {
            // members
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly AppDomain s_proxyDomain = AppDomain.CurrentDomain;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly string s_basePath = s_proxyDomain.BaseDirectory;

            /// <summary>
            /// The private bin folder under the base directory is searched first, then the base
            /// directory. InvokeEntryPoint creates the domain with the API folder as base and the
            /// framework folder name, such as net48, as the relative search path.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly string[] s_resolveDirectories = new string[] { Path.Combine(s_basePath, s_proxyDomain.RelativeSearchPath), s_basePath };

            // constructors
            public AppDomainProxy(TextWriter errorWriter, TextWriter outputWriter)
            {
                if (errorWriter != null)
                {
                    // Gives the child domain the host's console writers, so its output reaches the
                    // host's console, including the redirect file when one is active.
                    Console.SetError(errorWriter);
                }

                if (outputWriter != null)
                {
                    Console.SetOut(outputWriter);
                }

                // Handles both load contexts in the child domain; the handlers stay attached for
                // the domain's lifetime.
                s_proxyDomain.AssemblyResolve += ProxyAssemblyResolveEventHandler;
                s_proxyDomain.ReflectionOnlyAssemblyResolve += ProxyReflectionOnlyAssemblyResolveEventHandler;
            }

            // methods
            private static Assembly ProxyAssemblyResolveEventHandler(object sender, ResolveEventArgs args)
            {
                return ProxyAssemblyResolveEventHandler(sender, args, false);
            }

            private static Assembly ProxyReflectionOnlyAssemblyResolveEventHandler(object sender, ResolveEventArgs args)
            {
                return ProxyAssemblyResolveEventHandler(sender, args, true);
            }

            private static Assembly ProxyAssemblyResolveEventHandler(object sender, ResolveEventArgs args, bool reflectionOnly)
            {
                ArgumentNullExceptionExtensions.ThrowIfNull(args, nameof(args));

                // Only the simple name is used. The version, culture and key in the requested
                // identity are ignored, so the first existing <name>.dll wins.
                AssemblyName assemblyName = new AssemblyName(args.Name);
                string name = assemblyName.Name;
                string fileName = name + FileExtensionDynamicLinkLibrary;

                foreach (string directory in s_resolveDirectories)
                {
                    string assemblyPath = Path.Combine(directory, fileName);

                    if (File.Exists(assemblyPath))
                    {
                        return LoadAssemblyFrom(assemblyPath, reflectionOnly);
                    }
                }

                // Returning null tells the runtime that this handler could not resolve the name.
                return null;
            }
        }

        // members
        // ReSharper disable once AssignNullToNotNullAttribute
        private static readonly Comparer<Version> s_apiVersionComparer = ApiVersionComparer.Default;
        /// <summary>
        /// Folder of the host executable. It supplies netstandard and is the last fallback for
        /// other references.
        /// </summary>
        private static readonly string s_startupDirectory = System.Windows.Forms.Application.StartupPath;
        private static readonly AppDomain s_currentDomain = AppDomain.CurrentDomain;

        /// <summary>
        /// Set by InvokeEntryPoint and read by the reflection-only resolve handler. Both fields
        /// stay null until a folder is chosen, and GuessTargetFrameworkDirectory covers the gap for
        /// the framework folder.
        /// </summary>
        private static string s_currentApiDirectory;
        private static string s_targetFrameworkDirectory;

        // methods
        /// <summary>
        /// Starts the extension host with the specified command-line arguments.
        /// </summary>
        /// <param name="args">The command-line arguments passed to the host.</param>
        public static void Main(string[] args)
        {
            // The boxed result is either ExecuteAssembly's exit code or an HRESULT from
            // HandleException; Convert.ToInt32 unboxes it for Environment.Exit.
            object hostExitCode = RunApplication(args);

            if (hostExitCode is null)
            {
                Environment.Exit(ExitSuccess);
            }

            Environment.Exit(Convert.ToInt32(hostExitCode));
        }

        private static int GetProcessId()
        {
            using (Process currentProcess = Process.GetCurrentProcess())
            {
                return currentProcess.Id;
            }
        }

        /// <summary>
        /// Writes the exception text to Console.Error, which is the [EE] OutputWriter during
        /// redirection, and returns its HResult as the exit code. A null exception counts as
        /// success.
        /// </summary>
        private static int HandleException(Exception exception)
        {
            if (exception is null)
            {
                return ExitSuccess;
            }

            Console.Error.WriteLine(exception.ToString());

            return exception.HResult;
        }

        private static object RunApplication(string[] args)
        {
            Internals.CommandLine.ArgumentCollection arguments = Internals.CommandLine.ArgumentCollection.Parse(args);

            // With a redirect argument, all console output for this run goes to a file; without
            // it, InvokeEntryPoint writes to the plain console.
            if (arguments.ContainsKey("redirect"))
            {
                // The name parts are joined with dots and resolved against the current working
                // directory. For process 4242 and an assembly path ending in MyExt.dll, this gives
                // TcHmiExtensionContainer.4242.MyExt.dat.
                string redirectFile = Path.GetFullPath(string.Join(VersionSeparatorCharacter.ToString(), AssemblyNameTcHmiExtensionContainer, GetProcessId(), Path.GetFileNameWithoutExtension(arguments[ArgumentIdentifierAssemblyPath]), "dat"));

                // FileMode.Create truncates an existing file, and FileShare.Read lets other
                // processes read the log while it is being written.
                using (FileStream fileStream = File.Open(redirectFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // UTF-8 without a byte order mark. AutoFlush, set below, makes each message
                    // reach the file as soon as it is written.
                    UTF8Encoding encoding = new UTF8Encoding(false);

                    using (StreamWriter streamWriter = new StreamWriter(fileStream, encoding))
                    {
                        streamWriter.AutoFlush = true;

                        // Both OutputWriter instances share this synchronized wrapper, so error
                        // and output messages are serialized into one file.
                        using (TextWriter synchronizedTextWriter = TextWriter.Synchronized(streamWriter))
                        {
                            // The error writer is outermost so it is still installed when the
                            // catch below logs an exception. The inner output writer is disposed
                            // before the catch runs.
                            using (new OutputWriter(synchronizedTextWriter, true))
                            {
                                try
                                {
                                    using (new OutputWriter(synchronizedTextWriter, false))
                                    {
                                        return InvokeEntryPoint(arguments);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    return HandleException(exception);
                                }
                            }
                        }
                    }
                }
            }

            return InvokeEntryPoint(arguments);
        }

        /// <summary>
        /// Inspects the extension without running it, then selects the API and framework folders.
        /// It runs that folder's interop entry assembly in a new application domain, and any
        /// exception becomes an exit code through HandleException.
        /// </summary>
        private static object InvokeEntryPoint(Internals.CommandLine.ArgumentCollection arguments)
        {
            try
            {
                ArgumentNullExceptionExtensions.ThrowIfNull(arguments, nameof(arguments));

                string assemblyPath = arguments[ArgumentIdentifierAssemblyPath];


                // The handler is attached only while the extension is inspected; the finally block
                // detaches it even when a lookup throws.
                s_currentDomain.ReflectionOnlyAssemblyResolve += ReflectionOnlyAssemblyResolveEventHandler;

                try
                {
                    // Reflection-only loading reads the extension's metadata without running any
                    // of its code in this domain.
                    Assembly extensionAssembly = Assembly.ReflectionOnlyLoadFrom(assemblyPath);
                    AssemblyName apiAssemblyName = RetrieveApiAssembly(extensionAssembly) ?? throw new DllNotFoundException($"Assembly '{extensionAssembly.FullName}' loaded from '{extensionAssembly.Location}' must reference either assembly '{AssemblyNameTcHmiSrvExtNet}' or '{AssemblyNameTcHmiSrvExtNetCore}'.");
                    List<string> apiRootDirectories = new List<string>() { Path.Combine(s_startupDirectory, "API") };
                    // Goes two levels above the startup folder. The trailing separator is trimmed
                    // first so it does not count as a level: <root>/bin/x64/ gives <root>, and
                    // <root>/any/native becomes the second candidate.
                    string homeDirectory = Path.GetDirectoryName(Path.GetDirectoryName(s_startupDirectory.TrimEnd(Path.DirectorySeparatorChar)));

                    if (!string.IsNullOrEmpty(homeDirectory))
                    {
                        apiRootDirectories.Add(Path.Combine(homeDirectory, "any", "native"));
                    }

                    // The API folder under the startup folder wins when both candidates exist;
                    // FindApiRootDirectory throws when neither does.
                    string apiRootDirectory = FindApiRootDirectory(apiRootDirectories);

                    // A TcHmiSrvExtNet reference uses the newest folder under Legacy whatever
                    // version it names. A TcHmiSrvExtNet.Core reference is matched by its version.
                    if (string.Equals(apiAssemblyName.Name, AssemblyNameTcHmiSrvExtNet))
                    {
                        string apiRootDirectoryLegacy = Path.Combine(apiRootDirectory, "Legacy");
                        Version apiVersion = FindLatestApiVersion(apiRootDirectoryLegacy, null, null) ?? throw new DirectoryNotFoundException($"Cannot find a directory in '{apiRootDirectoryLegacy}' that contains an API version.");

                        s_currentApiDirectory = Path.Combine(apiRootDirectoryLegacy, apiVersion.ToString());
                    }
                    else
                    {
                        // The version in the extension's TcHmiSrvExtNet.Core reference is the
                        // lower bound for folder selection.
                        Version apiVersion = apiAssemblyName.Version;

                        s_currentApiDirectory = FindApiDirectory(apiRootDirectory, apiVersion);

                        if (string.IsNullOrEmpty(s_currentApiDirectory))
                        {
                            throw new DirectoryNotFoundException($"Cannot find a directory in '{apiRootDirectory}' that has a major number equal to the major number of API version '{apiVersion}'.");
                        }
                    }

                    TargetFrameworkMoniker targetFramework = extensionAssembly.GetTargetFrameworkMoniker();

                    // From here on, the resolve handler uses this folder instead of the net48
                    // guess.
                    s_targetFrameworkDirectory = FindTargetFrameworkDirectory(s_currentApiDirectory, targetFramework);

                    if (string.IsNullOrEmpty(s_targetFrameworkDirectory))
                    {
                        throw new DirectoryNotFoundException($"Cannot find a directory in '{s_currentApiDirectory}' that supports .NET target framework '{targetFramework}'.");
                    }

                    // When the extension asks for COM security, it is set up in this process
                    // before the child domain runs any extension code.
                    ComSecurity.EnsureInitializedFor(extensionAssembly);
                }
                finally
                {
                    s_currentDomain.ReflectionOnlyAssemblyResolve -= ReflectionOnlyAssemblyResolveEventHandler;
                }

                // The interop entry assembly comes from the chosen framework folder, not from the
                // extension's own folder.
                string entryPointAssemblyPath = Path.Combine(s_targetFrameworkDirectory, $"{AssemblyNameTcHmiExtensionContainerInterop}{FileExtensionDynamicLinkLibrary}");

                // The friendly name is the extension's file name, the base is the API folder and
                // the private path is the framework folder name. AppDomainProxy therefore searches
                // <api>/net48 first and then <api>.
                AppDomain entryPointDomain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(assemblyPath), s_currentDomain.Evidence, s_currentApiDirectory, Path.GetFileName(s_targetFrameworkDirectory), s_currentDomain.ShadowCopyFiles);
                Assembly proxyAssembly = Assembly.GetExecutingAssembly();
                Type type = typeof(AppDomainProxy);

                // Loads this host assembly into the child domain and runs AppDomainProxy's public
                // constructor there with the host's current console writers. This installs that
                // domain's resolve handlers before ExecuteAssembly.
                object value = entryPointDomain.CreateInstanceFromAndUnwrap(proxyAssembly.Location, type.FullName, false, BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, new object[] { Console.Error, Console.Out }, null, null);

                if (value is null)
                {
                    throw new InvalidOperationException($"Cannot create an instance of type '{type}' in application domain '{entryPointDomain.FriendlyName}'.");
                }

                // Blocks until the entry assembly finishes and yields its exit code; the argument
                // collection is passed to it as an array.
                return entryPointDomain.ExecuteAssembly(entryPointAssemblyPath, arguments.ToArray());
            }
            catch (Exception exception)
            {
                return HandleException(exception);
            }
        }

        /// <summary>
        /// Removes one trailing "-windows", so "6.0-windows" parses as 6.0; other suffixes stay and
        /// make Version.Parse throw.
        /// </summary>
        private static string TrimOsComponent(string targetFramework)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(targetFramework, nameof(targetFramework));

            return targetFramework.TrimEnd("-windows");
        }

        /// <summary>
        /// Matches by simple name, ordinally, among assemblies in this domain's execution context.
        /// The first match is reused whatever its version.
        /// </summary>
        private static Assembly FindLoadedAssembly(string name)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(name, nameof(name));

            Assembly[] assemblies = s_currentDomain.GetAssemblies();

            foreach (Assembly assembly in assemblies)
            {
                AssemblyName assemblyName = assembly.GetName();

                if (assemblyName != null && string.Equals(assemblyName.Name, name))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses the load context: LoadFrom for code that will run, ReflectionOnlyLoadFrom for
        /// metadata inspection only.
        /// </summary>
        private static Assembly LoadAssemblyFrom(string assemblyPath, bool reflectionOnly)
        {
            if (!reflectionOnly)
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            return Assembly.ReflectionOnlyLoadFrom(assemblyPath);
        }

        /// <summary>
        /// Throws when directory is null or empty, even if an assembly of that name is already
        /// loaded. Otherwise it reuses a loaded assembly before loading
        /// &lt;directory&gt;/&lt;name&gt;.dll.
        /// </summary>
        private static Assembly LoadAssembly(string directory, string name, bool reflectionOnly)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(directory, nameof(directory));

            return FindLoadedAssembly(name) ?? LoadAssemblyFrom(Path.Combine(directory, name + FileExtensionDynamicLinkLibrary), reflectionOnly);
        }

        /// <summary>
        /// Returns the single reference to TcHmiSrvExtNet or TcHmiSrvExtNet.Core, or null when
        /// there is none; referencing both is rejected as a bad image. Names compare ordinally, so
        /// case must match.
        /// </summary>
        private static AssemblyName RetrieveApiAssembly(Assembly extensionAssembly)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(extensionAssembly, nameof(extensionAssembly));

            AssemblyName[] referencedAssemblyNames = extensionAssembly.GetReferencedAssemblies();
            AssemblyName result = null;

            foreach (AssemblyName referencedAssemblyName in referencedAssemblyNames)
            {
                string name = referencedAssemblyName.Name;

                if (string.Equals(name, AssemblyNameTcHmiSrvExtNet) || string.Equals(name, AssemblyNameTcHmiSrvExtNetCore))
                {
                    if (result != null)
                    {
                        throw new BadImageFormatException($"Assembly '{extensionAssembly.FullName}' must not reference both assemblies '{AssemblyNameTcHmiSrvExtNet}' and '{AssemblyNameTcHmiSrvExtNetCore}'.", extensionAssembly.Location);
                    }

                    result = referencedAssemblyName;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the candidates in list order and returns the first existing one; the exception
        /// lists all of them.
        /// </summary>
        private static string FindApiRootDirectory(IEnumerable<string> apiRootDirectories)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(apiRootDirectories, nameof(apiRootDirectories));

            foreach (string apiRootDirectory in apiRootDirectories)
            {
                if (Directory.Exists(apiRootDirectory))
                {
                    return apiRootDirectory;
                }
            }

            throw new DirectoryNotFoundException("Cannot find any of the following directories: " + string.Join(", ", apiRootDirectories));
        }

        private static Version FindLatestApiVersion(string apiDirectory, Version apiVersion, Regex expression)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(apiDirectory, nameof(apiDirectory));

            Version nextApiVersion = null;
            IEnumerable<string> directories = Directory.EnumerateDirectories(apiDirectory);

            foreach (string directory in directories)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                string directoryName = directoryInfo.Name;

                if (expression == null || expression.IsMatch(directoryName))
                {
                    if (Version.TryParse(directoryName, out Version actualApiVersion))
                    {
                        if (apiVersion is null || s_apiVersionComparer.Compare(actualApiVersion, apiVersion) >= 0)
                        {
                            if (nextApiVersion is null || nextApiVersion < actualApiVersion)
                            {
                                nextApiVersion = actualApiVersion;
                            }
                        }
                    }
                }
            }

            return nextApiVersion;
        }

        /// <summary>
        /// A folder named exactly after the full version wins. Otherwise the newest folder that
        /// matches the pattern and is not older by Major.Minor is returned, or null if there is
        /// none.
        /// </summary>
        private static string FindApiDirectory(string apiDirectory, Version apiVersion)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(apiDirectory, nameof(apiDirectory));
            ArgumentNullExceptionExtensions.ThrowIfNull(apiVersion, nameof(apiVersion));

            string apiVersionDirectory = Path.Combine(apiDirectory, apiVersion.ToString());

            if (Directory.Exists(apiVersionDirectory))
            {
                return apiVersionDirectory;
            }

            // The pattern is the major number followed by three dot-separated numbers, unanchored;
            // for major 2 it reads 2(\.[0-9]+){3}.
            Regex expression = new Regex(@"" + apiVersion.Major + @"(\." + "[0-9]+){3}");
            Version nextApiVersion = FindLatestApiVersion(apiDirectory, apiVersion, expression);

            if (nextApiVersion != null)
            {
                return Path.Combine(apiDirectory, nextApiVersion.ToString());
            }

            return null;
        }

        /// <summary>
        /// Returns the first net* folder, in enumeration order, whose version is at least the
        /// target framework version. Null means no folder fits.
        /// </summary>
        private static string FindTargetFrameworkDirectory(string targetFrameworksDirectory, TargetFrameworkMoniker targetFramework)
        {
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(targetFrameworksDirectory, nameof(targetFrameworksDirectory));

            string targetFrameworkName = targetFramework.Name;

            if (string.IsNullOrEmpty(targetFrameworkName))
            {
                throw new ArgumentException($".NET target framework name cannot be null or empty.", nameof(targetFramework));
            }

            Version targetFrameworkVersion = targetFramework.Version ?? throw new ArgumentException($".NET target framework version cannot be null.", nameof(targetFramework));

            IEnumerable<string> directories = Directory.EnumerateDirectories(targetFrameworksDirectory);

            foreach (string directory in directories)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                string directoryName = directoryInfo.Name;

                if (string.IsNullOrEmpty(directoryName))
                {
                    throw new FormatException($".NET target framework directory was in an invalid format because it is empty.");
                }

                // "netcoreapp" and "netstandard" also start with "net", so they are excluded
                // before the general test.
                if (!directoryName.StartsWith("netcoreapp", StringComparison.Ordinal) && !directoryName.StartsWith(AssemblyNameNetStandard, StringComparison.Ordinal) && directoryName.StartsWith("net", StringComparison.Ordinal))
                {
                    string versionString = directoryName.Substring("net".Length);

                    if (!string.IsNullOrEmpty(versionString))
                    {
                        // A suffix without a dot is split into single digits, so "net48" gives
                        // "48", which is joined to "4.8". "net6.0-windows" keeps its dots and
                        // loses "-windows", giving 6.0. A suffix that is not a version makes
                        // Version.Parse throw.
                        Version targetFrameworkDirectoryVersion = Version.Parse(TrimOsComponent(versionString.Contains(VersionSeparatorCharacter) ? versionString : string.Join<char>(VersionSeparatorCharacter.ToString(), versionString)));

                        // ReSharper disable once InvertIf
                        if (targetFrameworkVersion <= targetFrameworkDirectoryVersion)
                        {
                            return directory;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Falls back to &lt;api&gt;/net48 while s_targetFrameworkDirectory is unset, which lets
        /// legacy assemblies resolve during inspection. It throws when the API folder is unset too.
        /// </summary>
        private static string GuessTargetFrameworkDirectory()
        {
            string result = s_targetFrameworkDirectory;

            if (string.IsNullOrEmpty(s_targetFrameworkDirectory))
            {
                string apiDirectory = s_currentApiDirectory;

                if (string.IsNullOrEmpty(apiDirectory))
                {
                    throw new InvalidOperationException($"Cannot guess the appropriate .NET target framework directory if the current API directory is not set.");
                }

                result = Path.Combine(apiDirectory, GeneralTargetFrameworkPattern);
            }

            return result;
        }

        /// <summary>
        /// InvokeEntryPoint attaches only this reflection-only variant; runtime loads in the child
        /// domain go through AppDomainProxy instead.
        /// </summary>
        private static Assembly ReflectionOnlyAssemblyResolveEventHandler(object sender, ResolveEventArgs args) => AssemblyResolveEventHandler(sender, args, true);

        /// <summary>
        /// Known names go to fixed folders: netstandard to the startup folder, TcHmiSrvExtNet.Core
        /// to the API folder, and the three TcHmiSrvExtNet assemblies to the framework folder or
        /// its net48 guess. Any other name is looked for as &lt;name&gt;.dll beside the requesting
        /// assembly, then in the API folder, then in the startup folder.
        /// </summary>
        private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args, bool reflectionOnly)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(args, nameof(args));

            AssemblyName assemblyName = new AssemblyName(args.Name);
            string name = assemblyName.Name;

            if (string.Equals(name, AssemblyNameNetStandard))
            {
                return LoadAssembly(s_startupDirectory, name, reflectionOnly);
            }

            if (string.Equals(name, AssemblyNameTcHmiSrvExtNetCore))
            {
                return LoadAssembly(s_currentApiDirectory, name, reflectionOnly);
            }

            if (string.Equals(name, AssemblyNameTcHmiSrvExtNet) || string.Equals(name, AssemblyNameTcHmiSrvExtNetDynamicSymbols) || string.Equals(name, AssemblyNameTcHmiSrvExtNetManagement))
            {
                return LoadAssembly(GuessTargetFrameworkDirectory(), name, reflectionOnly);
            }

            Assembly requestingAssembly = args.RequestingAssembly;
            string fileName = name + FileExtensionDynamicLinkLibrary;

            // The three passes set the search order. A null or empty folder, such as when no
            // requesting assembly is known, is skipped.
            for (int i = 0; i < 3; i++)
            {
                string directory;

                switch (i)
                {
                case 0:
                    directory = requestingAssembly == null ? null : Path.GetDirectoryName(requestingAssembly.Location);
                    break;
                case 1:
                    directory = s_currentApiDirectory;
                    break;
                case 2:
                    directory = s_startupDirectory;
                    break;
                default:
                    return null;
                }

                if (!string.IsNullOrEmpty(directory))
                {
                    string assemblyPath = Path.Combine(directory, fileName);

                    if (File.Exists(assemblyPath))
                    {
                        return LoadAssemblyFrom(assemblyPath, reflectionOnly);
                    }
                }
            }

            // Returning null lets the runtime treat the reference as unresolved.
            return null;
        }
    }
}
