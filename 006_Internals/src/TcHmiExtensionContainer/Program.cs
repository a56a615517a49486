/*
 * Hosts an extension assembly named by the "assembly-path" argument: it loads that assembly, finds
 * which of two API assemblies it references, picks a matching API version directory and a target
 * framework directory beneath it, then loads the interop assembly from there and invokes its entry
 * point with the original arguments. InvokeEntryPoint fills the static fields
 * s_currentApiDirectory and then s_targetFrameworkDirectory, in that order. The assembly resolve
 * handlers read these fields and are subscribed only while the extension is loaded and inspected,
 * so they must cope with the fields still being unset. With a "redirect" argument, console output
 * and error are replaced by OutputWriter instances that tag each message with a severity marker
 * and write it to a per-process file. Exceptions become exit codes through their HResult, and Main
 * passes the final result to Environment.Exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Internals.CommandLine;
using Internals.DotNet;
using Internals.Standard.Extensions;

namespace TcHmiExtensionContainer
{
    /// <summary>
    /// The <c>TcHmiExtensionContainer.Core</c> program.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode]
    public static class Program
    {
        #region Constants
        /// <summary>
        /// Exit code used when there is no result or no exception; Main and HandleException both
        /// fall back to it.
        /// </summary>
        private const int ExitSuccess = 0;

        /// <summary>
        /// Key of the required argument holding the extension assembly's path; its file name
        /// without extension also becomes part of the redirect file name.
        /// </summary>
        private const string ArgumentIdentifierAssemblyPath = "assembly-path";

        /// <summary>
        /// Simple assembly names, without version or culture, that the resolve handler routes to
        /// fixed directories; they are compared ordinally against AssemblyName.Name.
        /// </summary>
        private const string AssemblyNameNetStandard = "netstandard";
        /// <summary>
        /// Of these names, an extension must reference exactly one of AssemblyNameTcHmiSrvExtNet
        /// and AssemblyNameTcHmiSrvExtNetCore; the first selects the Legacy directory, the second a
        /// directory numbered after the referenced version.
        /// </summary>
        private const string AssemblyNameTcHmiSrvExtNet = "TcHmiSrvExtNet";
        private const string AssemblyNameTcHmiSrvExtNetDynamicSymbols = "TcHmiSrvExtNet.DynamicSymbols";
        private const string AssemblyNameTcHmiSrvExtNetManagement = "TcHmiSrvExtNet.Management";
        private const string AssemblyNameTcHmiSrvExtNetCore = "TcHmiSrvExtNet.Core";

        private const string AssemblyNameTcHmiExtensionContainer = "TcHmiExtensionContainer";
        /// <summary>
        /// Name of the assembly whose entry point is finally invoked, loaded as &lt;target
        /// framework directory&gt;/TcHmiExtensionContainer.Interop.dll.
        /// </summary>
        private const string AssemblyNameTcHmiExtensionContainerInterop = AssemblyNameTcHmiExtensionContainer + ".Interop";

        private const string FileExtensionDynamicLinkLibrary = ".dll";

        /// <summary>
        /// Used only by GuessTargetFrameworkDirectory: net8.0 is the preferred exact directory name
        /// on other platforms, and net8.0-windows is preferred on Windows.
        /// </summary>
        private const string GeneralTargetFramework = "net8.0";
        private const string WindowsTargetFrameworkSuffix = "-windows";
        private const string WindowsTargetFramework = GeneralTargetFramework + WindowsTargetFrameworkSuffix;

        /// <summary>
        /// Search patterns for Directory.EnumerateDirectories; "net*" also matches names such as
        /// netstandard2.0 or net8.0-windows, which can then serve as fallbacks when no exact name
        /// exists.
        /// </summary>
        private const string WindowsTargetFrameworkPattern = "*" + WindowsTargetFrameworkSuffix;
        private const string GeneralTargetFrameworkPattern = "net*";

        /// <summary>
        /// Separates version components and also joins the parts of the redirect file name.
        /// </summary>
        private const char VersionSeparatorCharacter = '.';
        #endregion

        #region Static Fields
        /// <summary>
        /// Set by InvokeEntryPoint to the chosen API version directory before
        /// s_targetFrameworkDirectory is set; read by the resolve handler and by the final load of
        /// the Core API assembly, and null until then.
        /// </summary>
        private static string? s_currentApiDirectory;
        /// <summary>
        /// Set last inside the guarded block; while it is still null, the resolve handler falls
        /// back to GuessTargetFrameworkDirectory.
        /// </summary>
        private static string? s_targetFrameworkDirectory;

        private static readonly Comparer<Version> s_apiVersionComparer = ApiVersionComparer.Default;

        /// <summary>
        /// AppContext.BaseDirectory normally ends with a directory separator, which
        /// InvokeEntryPoint trims before walking up to parent directories.
        /// </summary>
        private static readonly string s_startupDirectory = AppContext.BaseDirectory;
        private static readonly AppDomain s_currentDomain = AppDomain.CurrentDomain;
        private static readonly AssemblyLoadContext s_defaultContext = AssemblyLoadContext.Default;

        /// <summary>
        /// Minimum netcoreapp versions, shared as values by the lookup table below.
        /// </summary>
        private static readonly Version s_firstNetCoreTargetFrameworkVersion = new Version(1, 0);
        private static readonly Version s_secondNetCoreTargetFrameworkVersion = new Version(2, 0);
        private static readonly Version s_thirdNetCoreTargetFrameworkVersion = new Version(3, 0);

        /// <summary>
        /// Maps an extension's netstandard version to the lowest netcoreapp directory version that
        /// can host it: 1.0 to 1.6 map to 1.0, 2.0 maps to 2.0, and 2.1 maps to 3.0. Other versions
        /// have no entry, so netcoreapp directories are skipped for them. Keys match by full
        /// Version equality, so 2.0.0 would not find the 2.0 entry.
        /// </summary>
        private static readonly Dictionary<Version, Version> s_netCoreAppTargetFrameworkVersions =
            new Dictionary<Version, Version>() {
                { new Version(1, 0), s_firstNetCoreTargetFrameworkVersion },
                { new Version(1, 1), s_firstNetCoreTargetFrameworkVersion },
                { new Version(1, 2), s_firstNetCoreTargetFrameworkVersion },
                { new Version(1, 3), s_firstNetCoreTargetFrameworkVersion },
                { new Version(1, 4), s_firstNetCoreTargetFrameworkVersion },
                { new Version(1, 5), s_firstNetCoreTargetFrameworkVersion },
                { new Version(1, 6), s_firstNetCoreTargetFrameworkVersion },
                { new Version(2, 0), s_secondNetCoreTargetFrameworkVersion },
                { new Version(2, 1), s_thirdNetCoreTargetFrameworkVersion }
            };
        #endregion

        #region Main Method
        /// <summary>
        /// Entry point.
        /// </summary>
        /// <param name="args">A <see cref="T:string[]" /> that contains the command line arguments.</param>
        public static void Main(string[] args)
        {
            // RunApplication returns the entry point's return value, an HResult from
            // HandleException, or null when the invoked entry point returns nothing.
            var result = RunApplication(args);
            // Environment.Exit does not return, so the next line runs only for a non-null result,
            // such as a boxed int from the entry point or from HandleException.
            if (result is null) Environment.Exit(ExitSuccess);
            Environment.Exit(Convert.ToInt32(result));
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Used only to make the redirect file name distinct per process.
        /// </summary>
        private static int GetProcessId() => Environment.ProcessId;
        /// <summary>
        /// Writes the full exception text to Console.Error, which in redirect mode is still the
        /// error OutputWriter, and returns the exception's HResult as the exit code; a null
        /// exception yields ExitSuccess.
        /// </summary>
        private static int HandleException(Exception? exception)
        {
            if (exception is null) return ExitSuccess;
            Console.Error.WriteLine(exception.ToString());
            return exception.HResult;
        }

        /// <summary>
        /// Without "redirect" this simply forwards to InvokeEntryPoint; with it, console output and
        /// error are captured into a file until the method returns.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        private static object? RunApplication(string[] args)
        {
            var arguments = ArgumentCollection.Parse(args);
            if (arguments.ContainsKey("redirect"))
            {
                // Builds a name such as TcHmiExtensionContainer.Core.1234.MyExt.dat for process id
                // 1234 and assembly-path C:\Ext\MyExt.dll; Path.GetFullPath places it in the
                // current working directory.
                var fileNameAssemblyPath = Path.GetFullPath(string.Join(VersionSeparatorCharacter, AssemblyNameTcHmiExtensionContainer, "Core", GetProcessId(), Path.GetFileNameWithoutExtension(arguments[ArgumentIdentifierAssemblyPath]), "dat"));
                // FileMode.Create truncates a file left by an earlier run with the same process
                // id; FileShare.Read lets other processes read the log while it is being written.
                using var fileStream = File.Open(fileNameAssemblyPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                // The false argument suppresses the byte order mark, so the file starts directly
                // with the first message.
                UTF8Encoding encoding = new UTF8Encoding(false);
                // AutoFlush writes each message through to the file at once, so the log stays
                // current while the process is still running.
                using var streamWriter = new StreamWriter(fileStream, encoding) {
                    AutoFlush = true
                };
                // Both OutputWriter instances share this writer; the synchronized wrapper
                // serializes their writes when output and error come from different threads.
                using var textWriter = TextWriter.Synchronized(streamWriter);
                // Created outside the try so that Console.Error stays redirected while the catch
                // block writes the exception; it restores the previous Console.Error only when the
                // method returns, and the using declarations are disposed in reverse order, ending
                // with the file stream.
                using var errorTextWriter = new OutputWriter(textWriter, true);
                try
                {
                    // Disposed when the try block exits, which restores Console.Out before any
                    // catch handler runs.
                    using var standardTextWriter = new OutputWriter(textWriter, false);
                    // InvokeEntryPoint converts its own failures into exit codes, so the catch
                    // below only sees failures outside it, such as constructing the output writer
                    // above.
                    return InvokeEntryPoint(arguments);
                }
                catch (Exception exception) { return HandleException(exception); }
            }
            else { return InvokeEntryPoint(arguments); }
        }

        /// <summary>
        /// Returns the interop entry point's result, or an HResult through HandleException for any
        /// failure along the way, including missing directories and a missing entry point.
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S1905:Redundant casts should not be used", Justification = "<Pending>")]
        private static object? InvokeEntryPoint(ArgumentCollection arguments)
        {
            try
            {
                _ = arguments.ThrowIfNull();

                string assemblyPath = arguments[ArgumentIdentifierAssemblyPath];

                // The handlers are subscribed only while the extension is loaded and inspected;
                // the finally block removes them on every path, so they are no longer registered
                // when the interop assembly is loaded below.
                s_currentDomain.AssemblyResolve += AssemblyResolveEventHandler;
                s_currentDomain.ReflectionOnlyAssemblyResolve += ReflectionOnlyAssemblyResolveEventHandler;
                try
                {
                    // References of the extension that the runtime cannot find on its own are
                    // requested from the resolve handlers while it is loaded and inspected here.
                    var loadedAssembly = s_defaultContext.LoadFromAssemblyPath(assemblyPath);

                    // Decides between the legacy API and the Core API from the extension's
                    // references; having neither reference is rejected here, and having both is
                    // rejected inside RetrieveApiAssembly.
                    var apiAssemblyName = RetrieveApiAssembly(loadedAssembly) ?? throw new DllNotFoundException($"Assembly '{loadedAssembly.FullName}' loaded from '{loadedAssembly.Location}' must reference either assembly '{AssemblyNameTcHmiSrvExtNet}' or '{AssemblyNameTcHmiSrvExtNetCore}'.");
                    // Candidate API roots in order of preference; FindApiRootDirectory takes the
                    // first one that exists.
                    var apiRootDirectories = new List<string>
                    {
                        #region s_startupDirectory/API
                        Path.Combine(s_startupDirectory, "API")
                        #endregion
                    };

                    #region s_startupDirectory/../../any/native
                    // Trimming the trailing separator first makes GetDirectoryName step up real
                    // levels: /opt/app/bin/net8.0/ becomes /opt/app/bin/net8.0, then /opt/app/bin,
                    // then /opt/app, giving /opt/app/any/native. Near a file system root the
                    // result can be null, and the candidate is then left out.
                    var sourceDirectory = Path.GetDirectoryName(Path.GetDirectoryName(s_startupDirectory.TrimEnd(Path.DirectorySeparatorChar)));
                    if (!string.IsNullOrEmpty(sourceDirectory)) apiRootDirectories.Add(Path.Combine(sourceDirectory, "any", "native"));
                    #endregion

                    var sourceRootDirectory = FindApiRootDirectory(apiRootDirectories);
                    // Any name other than the legacy one reaches default, which, given
                    // RetrieveApiAssembly, can only be the Core name.
                    switch (apiAssemblyName.Name)
                    {
                        #region TcHmiSrvExtNet
                        case AssemblyNameTcHmiSrvExtNet:
                            // The legacy API keeps its versions below a Legacy subdirectory; the
                            // referenced version is ignored and the newest directory wins.
                            var apiLegacyDirectory = Path.Combine(sourceRootDirectory, "Legacy");

                            //We want the latest legacy API version.
                            var apiLegacyVersion = FindLatestApiVersion(apiLegacyDirectory) ?? throw new DirectoryNotFoundException($"Cannot find a directory in '{apiLegacyDirectory}' that contains an API version.");

                            s_currentApiDirectory = Path.Combine(apiLegacyDirectory, $"{apiLegacyVersion}");
                            break;
                        #endregion

                        #region TcHmiSrvExtNetCore
                        default:
                            // The referenced version decides: an exactly named directory first,
                            // otherwise the newest same-major directory at or above its
                            // major.minor, as traced in FindApiDirectory.
                            var apiVersion = apiAssemblyName.Version;
                            s_currentApiDirectory = FindApiDirectory(sourceRootDirectory, apiVersion!);
                            if (string.IsNullOrEmpty(s_currentApiDirectory)) throw new DirectoryNotFoundException($"Cannot find a directory in '{sourceRootDirectory}' that has a major number equal to the major number of API version '{apiVersion}'.");
                            break;
                        #endregion
                    }

                    // The extension's framework name and version, such as netstandard 2.0, decide
                    // which subdirectory of the API directory can host it.
                    var targetFrameworkMoniker = loadedAssembly.GetTargetFrameworkMoniker();
                    s_targetFrameworkDirectory = FindTargetFrameworkDirectory(s_currentApiDirectory, targetFrameworkMoniker);
                    if (string.IsNullOrEmpty(s_targetFrameworkDirectory)) throw new DirectoryNotFoundException($"Cannot find a directory in '{s_currentApiDirectory}' that supports .NET target framework '{targetFrameworkMoniker}'.");
                }
                finally
                {
                    s_currentDomain.AssemblyResolve -= AssemblyResolveEventHandler;
                    s_currentDomain.ReflectionOnlyAssemblyResolve -= ReflectionOnlyAssemblyResolveEventHandler;
                }

                // With the handlers removed, the interop assembly is loaded by path from the
                // selected target framework directory.
                var interopAssemblyPath = Path.Combine(s_targetFrameworkDirectory!, $"{AssemblyNameTcHmiExtensionContainerInterop}{FileExtensionDynamicLinkLibrary}");
                var entryAssembly = Assembly.LoadFrom(interopAssemblyPath);
                // An interop assembly without an entry point ends the run with the HResult of
                // EntryPointNotFoundException.
                var entryMethod = entryAssembly.EntryPoint ?? throw new EntryPointNotFoundException(entryAssembly.Location);

                // The Core API assembly is loaded from the API directory in both the legacy case
                // and the Core case before the entry point runs.
                Assembly.LoadFrom(Path.Combine(s_currentApiDirectory!, $"{AssemblyNameTcHmiSrvExtNetCore}{FileExtensionDynamicLinkLibrary}"));
                // The argument array is wrapped in an object[] so that it is passed as the entry
                // point's single parameter instead of being spread into separate arguments. An
                // exception thrown inside the entry point arrives wrapped in
                // TargetInvocationException, so the wrapper's HResult becomes the exit code.
                return entryMethod.Invoke(obj: null, new object[] { arguments.ToArray() });
            }
            catch (Exception exception) { return HandleException(exception); }
        }
        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Strips an operating system suffix, so "net8.0-windows" can be parsed as a version.
        /// </summary>
        private static string TrimOsComponent(string targetFramework)
        {
            _ = targetFramework.ThrowIfNullOrEmpty();

            var framework = targetFramework.TrimEnd(WindowsTargetFrameworkSuffix)!;

            return framework;
        }

        /// <summary>
        /// Returns the first assembly in the domain whose simple name matches ordinally, whatever
        /// its version, or null if there is none.
        /// </summary>
        private static Assembly? FindLoadedAssembly(string name)
        {
            _ = name.ThrowIfNullOrEmpty();

            var loadedAssemblies = s_currentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();

                if (assemblyName is not null && string.Equals(assemblyName.Name, name))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// reflectionOnly selects AssemblyLoadContext.Default.LoadFromAssemblyPath, and otherwise
        /// Assembly.LoadFrom is used; both load by full path.
        /// </summary>
        private static Assembly LoadAssemblyFrom(string assemblyPath, bool reflectionOnly)
        {
            if (!reflectionOnly) return Assembly.LoadFrom(assemblyPath);
            return s_defaultContext.LoadFromAssemblyPath(assemblyPath);
        }

        /// <summary>
        /// Reuses an assembly already loaded under the same name, so repeated resolve requests do
        /// not load the file again; otherwise it loads name.dll from the given directory.
        /// </summary>
        private static Assembly? LoadAssembly(string directory, string name, bool reflectionOnly)
        {
            _ = directory.ThrowIfNullOrEmpty();

            var loadedAssembly = FindLoadedAssembly(name);
            return loadedAssembly ?? LoadAssemblyFrom(Path.Combine(directory, $"{name}{FileExtensionDynamicLinkLibrary}"), reflectionOnly);
        }

        /// <summary>
        /// Scans the extension's direct references for the legacy or Core API name. It returns the
        /// single match, returns null when neither name appears, and throws BadImageFormatException
        /// on a second match of either name, even a repeated one.
        /// </summary>
        private static AssemblyName? RetrieveApiAssembly(Assembly extensionAssembly)
        {
            _ = extensionAssembly.ThrowIfNull();

            var referencedAssemblyNames = extensionAssembly.GetReferencedAssemblies();
            AssemblyName? referencedAssemblyName = null;

            foreach (var assemblyName in referencedAssemblyNames)
            {
                var name = assemblyName.Name;
                if (string.Equals(name, AssemblyNameTcHmiSrvExtNet) || string.Equals(name, AssemblyNameTcHmiSrvExtNetCore))
                {
                    if (referencedAssemblyName is not null) throw new BadImageFormatException($"Assembly '{extensionAssembly.FullName}' must not reference both assemblies '{AssemblyNameTcHmiSrvExtNet}' and '{AssemblyNameTcHmiSrvExtNetCore}'.", extensionAssembly.Location);
                    referencedAssemblyName = assemblyName;
                }
            }

            return referencedAssemblyName;
        }

        /// <summary>
        /// Returns the first existing directory in the given order, for example startup/API before
        /// ../../any/native, and throws with every candidate listed when none exists.
        /// </summary>
        private static string FindApiRootDirectory(IEnumerable<string> apiRootDirectories)
        {
            _ = apiRootDirectories.ThrowIfNull();
            foreach (var apiRootDirectory in apiRootDirectories)
            {
                if (Directory.Exists(apiRootDirectory)) return apiRootDirectory;
            }
            throw new DirectoryNotFoundException($"Cannot find any of the following directories: {string.Join(", ", apiRootDirectories)}");
        }

        /// <summary>
        /// Returns the highest Version among the subdirectory names of apiDirectory, optionally
        /// filtered by a name pattern and by a lower bound compared on major and minor only; it
        /// returns null when nothing qualifies, including for a directory with no subdirectories.
        /// </summary>
        private static Version? FindLatestApiVersion(string apiDirectory, Version? apiVersion = null, Regex? expression = null)
        {
            _ = apiDirectory.ThrowIfNullOrEmpty();

            Version? apiCurrentVersion = null;
            foreach (var apiSubdirectory in Directory.EnumerateDirectories(apiDirectory))
            {
                var directoryInfo = new DirectoryInfo(apiSubdirectory);
                var apiSubdirectoryName = directoryInfo.Name;

                // A name must pass the pattern, if one is given, and parse as a Version;
                // Version.TryParse needs two to four numeric components, so names like 5 or beta
                // are skipped.
                if (expression is null || expression.IsMatch(apiSubdirectoryName))
                if (Version.TryParse(apiSubdirectoryName, out Version? currentApiVersion))
                {
                    if (apiVersion is null || 0 <= s_apiVersionComparer.Compare(currentApiVersion, apiVersion))
                    {
                        // The maximum itself uses the full Version comparison, so build and
                        // revision break ties between equal major.minor values.
                        if (apiCurrentVersion is null || apiCurrentVersion < currentApiVersion) apiCurrentVersion = currentApiVersion;
                    }
                }
            }

            return apiCurrentVersion;
        }

        /// <summary>
        /// Resolves the directory for a referenced API version: the exact directory first, then the
        /// newest qualifying directory with the same major number, and otherwise null.
        /// </summary>
        private static string? FindApiDirectory(string apiDirectory, Version apiVersion)
        {
            _ = apiDirectory.ThrowIfNullOrEmpty();
            _ = apiVersion.ThrowIfNull();

            var path = Path.Combine(apiDirectory, $"{apiVersion}");
            if (Directory.Exists(path)) return path;

            var majorVersionExpression = new Regex($"^{apiVersion.Major}(\\.[0-9]+){{3}}$");
            var apiCurrentVersion = FindLatestApiVersion(apiDirectory, apiVersion, majorVersionExpression);
            if (apiCurrentVersion is not null) return Path.Combine(apiDirectory, $"{apiCurrentVersion}");

            return null;
        }

        /// <summary>
        /// Returns the first subdirectory, in enumeration order rather than sorted order, whose
        /// framework can host the extension's framework, or null when none fits. Names that are not
        /// netcoreapp, netstandard or net followed by a dotted version are skipped.
        /// </summary>
        private static string? FindTargetFrameworkDirectory(string targetFrameworksDirectory, TargetFrameworkMoniker targetFramework)
        {
            _ = targetFrameworksDirectory.ThrowIfNullOrEmpty();

            var targetFrameworkName = targetFramework.Name;
            if (string.IsNullOrEmpty(targetFrameworkName)) throw new ArgumentException(".NET target framework name cannot be null or empty.", nameof(targetFramework));

            var targetFrameworkVersion = targetFramework.Version!;
            if (targetFrameworkVersion is null) throw new ArgumentException(".NET target framework version cannot be null.", nameof(targetFramework));

            foreach (var subDirectory in Directory.EnumerateDirectories(targetFrameworksDirectory))
            {
                var directoryInfo = new DirectoryInfo(subDirectory);
                var directoryName = directoryInfo.Name;
                if (string.IsNullOrEmpty(directoryName)) throw new FormatException(".NET target framework directory was in an invalid format because it is empty.");

                // netcoreapp and netstandard are tested before the plain net prefix, which would
                // also match both of them.
                if (directoryName.StartsWith("netcoreapp", StringComparison.Ordinal))
                {
                    // The text after the prefix must parse as a version; otherwise Version.Parse
                    // throws and that exception ends the whole search.
                    var version = Version.Parse(directoryName.TrimStart("netcoreapp"));
                    if (string.Equals(targetFrameworkName, "netcoreapp"))
                    {
                        // A netcoreapp extension fits any netcoreapp directory of the same or a
                        // higher version: version 3.1 accepts netcoreapp3.1 but skips
                        // netcoreapp2.1.
                        if (targetFrameworkVersion > version) continue;
                    }
                    else
                    {
                        // Any other extension framework is translated through the table:
                        // netstandard 2.0 needs at least netcoreapp2.0, so netcoreapp3.1 is
                        // accepted and netcoreapp1.0 is skipped; an unmapped version skips every
                        // netcoreapp directory.
                        if (!s_netCoreAppTargetFrameworkVersions.TryGetValue(targetFrameworkVersion, out Version? netCoreAppTargetFrameworkVersion)) continue;
                        if (netCoreAppTargetFrameworkVersion > version) continue;
                    }
                }
                else
                {
                    if (directoryName.StartsWith(AssemblyNameNetStandard, StringComparison.Ordinal))
                    {
                        // A netcoreapp extension is never placed in a netstandard directory; other
                        // extensions need a netstandard version at least as high as their own, so
                        // version 2.0 accepts netstandard2.1.
                        if (string.Equals(targetFrameworkName, "netcoreapp")) continue;
                        var version = Version.Parse(directoryName.TrimStart(AssemblyNameNetStandard));
                        if (targetFrameworkVersion > version) continue;
                    }
                    else if (directoryName.StartsWith("net", StringComparison.Ordinal) && directoryName.Contains(VersionSeparatorCharacter))
                    {
                        // The OS suffix is stripped before parsing, so net8.0-windows yields
                        // version 8.0. The extension's version is compared directly, whatever its
                        // framework name, so netstandard 2.0 is accepted by net8.0.
                        var netFrameworkVersion = TrimOsComponent(directoryName);
                        var version = Version.Parse(netFrameworkVersion.TrimStart("net"));
                        if (targetFrameworkVersion > version) continue;
                    }
                    else continue;
                }
                return subDirectory;
            }

            return null;
        }

        /// <summary>
        /// Picks the directory named exactly name among those matching pattern; otherwise it takes
        /// the last match in enumeration order, and it throws when nothing matches.
        /// </summary>
        private static string? FindTargetFrameworkDirectory(string targetFrameworksDirectory, string pattern, string name)
        {
            _ = targetFrameworksDirectory.ThrowIfNullOrEmpty();
            _ = pattern.ThrowIfNullOrEmpty();
            _ = name.ThrowIfNullOrEmpty();

            // Starts empty, so an empty value after the loop means no directory matched the
            // pattern.
            string? fallbackTargetFramework = string.Empty;
            foreach (var targetFramework in Directory.EnumerateDirectories(targetFrameworksDirectory, pattern))
            {
                if (string.Equals(Path.GetFileName(targetFramework), name)) return targetFramework;
                fallbackTargetFramework = targetFramework;
            }

            if (string.IsNullOrEmpty(fallbackTargetFramework)) throw new DirectoryNotFoundException($"Cannot find a directory in '{targetFrameworksDirectory}' that matches '{pattern}'.");
            return fallbackTargetFramework;
        }

        /// <summary>
        /// Serves resolve requests that arrive before s_targetFrameworkDirectory is set. It chooses
        /// by operating system, preferring net8.0-windows on Windows and net8.0 elsewhere, or
        /// falling back to another matching directory. The guess is returned but not stored.
        /// </summary>
        private static string GuessTargetFrameworkDirectory()
        {
            var targetFrameworkDirectory = s_targetFrameworkDirectory;
            if (string.IsNullOrEmpty(s_targetFrameworkDirectory))
            {
                var apiDirectory = s_currentApiDirectory;
                // Without an API directory there is nothing to search, for example when a request
                // arrives before InvokeEntryPoint has chosen one.
                if (string.IsNullOrEmpty(apiDirectory)) throw new InvalidOperationException("Cannot guess the appropriate .NET target framework directory if the current API directory is not set.");
                return !RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? FindTargetFrameworkDirectory(apiDirectory, GeneralTargetFrameworkPattern, GeneralTargetFramework)! : FindTargetFrameworkDirectory(apiDirectory, WindowsTargetFrameworkPattern, WindowsTargetFramework)!;
            }
            return targetFrameworkDirectory!;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Both events share one implementation; the flag only selects how a found file is loaded,
        /// as LoadAssemblyFrom shows.
        /// </summary>
        private static Assembly? AssemblyResolveEventHandler(object? sender, ResolveEventArgs args) => AssemblyResolveEventHandler(sender, args, false);
        private static Assembly? ReflectionOnlyAssemblyResolveEventHandler(object? sender, ResolveEventArgs args) => AssemblyResolveEventHandler(sender, args, true);
        /// <summary>
        /// Routes by simple name: netstandard comes from the startup directory, the Core API from
        /// the current API directory, and the legacy API with its DynamicSymbols and Management
        /// companions from the target framework directory, guessed if it is not yet known. Every
        /// other name is probed as name.dll in three places, and null is returned when none holds
        /// it.
        /// </summary>
        private static Assembly? AssemblyResolveEventHandler(object? sender, ResolveEventArgs args, bool reflectionOnly)
        {
            _ = args.ThrowIfNull();

            var assemblyName = new AssemblyName(args.Name);

            var name = assemblyName.Name!;
            if (string.Equals(name, AssemblyNameNetStandard))
            {
                return LoadAssembly(s_startupDirectory, name, reflectionOnly);
            }
            else if (string.Equals(name, AssemblyNameTcHmiSrvExtNetCore))
            {
                return LoadAssembly(s_currentApiDirectory!, name, reflectionOnly);
            }
            else if (string.Equals(name, AssemblyNameTcHmiSrvExtNet) || string.Equals(name, AssemblyNameTcHmiSrvExtNetDynamicSymbols) || string.Equals(name, AssemblyNameTcHmiSrvExtNetManagement))
            {
                return LoadAssembly(GuessTargetFrameworkDirectory(), name, reflectionOnly);
            }
            else
            {
                var requestingAssembly = args.RequestingAssembly;
                var fileName = $"{name}{FileExtensionDynamicLinkLibrary}";

                // Probing order: the requesting assembly's directory, then the current API
                // directory, then the startup directory. The first existing file is loaded, and
                // directories that are unset are passed over.
                const int maxSearchDirectories = 3;
                for (int i = 0; i < maxSearchDirectories; i++)
                {
                    string? searchDirectory;
                    switch (i)
                    {
                        case 0:
                            searchDirectory = requestingAssembly is not null ? Path.GetDirectoryName(requestingAssembly.Location) : null;
                            break;
                        case 1:
                            searchDirectory = s_currentApiDirectory;
                            break;
                        case 2:
                            searchDirectory = s_startupDirectory;
                            break;
                        default:
                            return null;
                    }

                    if (!string.IsNullOrEmpty(searchDirectory))
                    {
                        string filePath = Path.Combine(searchDirectory, fileName);
                        if (File.Exists(filePath))
                        {
                            return LoadAssemblyFrom(filePath, reflectionOnly);
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Implements a specialized, partial <see cref="Comparer{T}"/> for API versions.<br/>
        /// The comparison is based on the major and minor portions of the actual version without build and revision portions.
        /// </summary>
        private sealed class ApiVersionComparer
        : Comparer<Version>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly Comparer<Version?> s_versionComparer = Comparer<Version?>.Default;

            /// <summary>
            /// Private so that Default is the only instance.
            /// </summary>
            private ApiVersionComparer()
            {
            }

            /// <summary>
            /// Gets one of the <see cref="ApiVersionComparer"/> static instances.<br/>
            /// The following version components are supported by the comparison.
            /// <list type="bullet">
            ///   <item><see cref="Version.Major"/></item>
            ///   <item><see cref="Version.Minor"/></item>
            /// </list>
            /// </summary>
            /// <value>A new <see cref="Comparer{T}"/> that uses the required behavior.</value>
            public static Comparer<Version> Default { get; } = new ApiVersionComparer();

            private static Version? CreateApiVersion(Version? version) => version is not null ? new Version(version.Major, version.Minor) : null;

            //<inheritdoc/>
            public override int Compare(Version? x, Version? y) => s_versionComparer.Compare(CreateApiVersion(x), CreateApiVersion(y));
        }

        /// <summary>
        /// A helper class that replaces the console output or error writer and prefixes each message with a severity marker.
        /// </summary>
        /// <seealso cref="TextWriter"/>
        private sealed class OutputWriter
        : TextWriter
        {
            /// <summary>
            /// Guards _isDisposed so the console is restored only once, even when Dispose runs
            /// twice or concurrently.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly object _isDisposedLock = new object();

            /// <summary>
            /// Recognized severity markers; a message that already starts with one of them followed
            /// by a space keeps it instead of getting the writer's default.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private static readonly string[] s_prefixes = { "[DD]", "[VV]", "[II]", "[WW]", "[EE]", "[CC]", "[EC]" };

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const string Space = " ";

            /// <summary>
            /// The console writer that was active at construction, which Dispose puts back; for
            /// writers on the same stream, disposal must therefore run in reverse order of
            /// construction to restore the original.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TextWriter _console;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _error;
            /// <summary>
            /// [EE] for the error writer and [II] for output; it is placed on both ends of untagged
            /// messages.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _prefix;
            /// <summary>
            /// The shared target writer; OutputWriter never disposes it, and its owner does.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TextWriter _writer;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool _isDisposed;

            /// <summary>
            /// Initializes a new instance of the <see cref="OutputWriter"/> class.<br/>
            /// </summary>
            /// <param name="writer">The <see cref="TextWriter"/> instance.</param>
            /// <param name="error"><see langword="true"/> for <see cref="Console.Error"/>; <see langword="false"/> for <see cref="Console.Out"/>.</param>
            /// <exception cref="ArgumentNullException">When <paramref name="writer"/> is <see langword="null"/>.</exception>
            public OutputWriter(TextWriter writer, bool error)
            {
                // Construction immediately installs this instance as Console.Error or Console.Out,
                // so it must be disposed to restore the previous writer.
                _writer = writer ?? throw new ArgumentNullException(nameof(writer));
                _error = error;
                if (_error)
                {
                    _console = Console.Error;
                    _prefix = "[EE]";
                    Console.SetError(this);
                }
                else
                {
                    _console = Console.Out;
                    _prefix = "[II]";
                    Console.SetOut(this);
                }
            }
#region TextWriter Implementation

            /// <inheritdoc/>
            public override Encoding Encoding => _writer.Encoding;

            /// <summary>
            /// Only a marker followed by a space counts: "[WW] low disk" yields [WW], while
            /// "[WW]low disk" yields null.
            /// </summary>
            private static string? GetPrefix(string value)
            {
                foreach (var prefix in s_prefixes)
                {
                    if (value.StartsWith($"{prefix}{Space}", StringComparison.Ordinal)) return prefix;
                }
                return null;
            }

            /// <summary>
            /// Appends a space, the marker again and a line break, so "[WW] low disk" becomes "[WW]
            /// low disk [WW]" plus a newline.
            /// </summary>
            private static string CreateMessage(string value, string prefix) => value + Space + prefix + Environment.NewLine;
            private string? CreateMessage(string? value)
            {
                // Empty text and a bare line terminator produce nothing, so a terminator written
                // as a separate call adds no blank line; each message already ends with its own
                // newline.
                if (string.IsNullOrEmpty(value) || string.Equals(value, NewLine)) return null;
                var prefix = GetPrefix(value);
                // Untagged text is wrapped with the default marker on both sides, so "hello" on
                // the error writer becomes "[EE] hello [EE]" plus a newline.
                return prefix is not null ? CreateMessage(value, prefix) : _prefix + Space + CreateMessage(value, _prefix);
            }

            /// <inheritdoc/>
            public override void Write(char value) => Write(value.ToString());

            /// <inheritdoc/>
            public override void Write(char[]? buffer) => Write(new string(buffer));

            /// <inheritdoc/>
            public override void Write(char[] buffer, int index, int count) => Write(new string(buffer, index, count));

            /// <inheritdoc/>
            public override void Write(string? value)
            {
                // Each call forms one complete line, so single characters or buffer pieces written
                // separately each become their own tagged line.
                var messageText = CreateMessage(value);
                if (messageText is not null) _writer.Write(messageText);
            }

            /// <inheritdoc/>
            public override void Write(ReadOnlySpan<char> buffer) => Write(new string(buffer));

            /// <inheritdoc/>
            public override Task WriteAsync(char value) => WriteAsync($"{value}");

            /// <inheritdoc/>
            public override Task WriteAsync(char[] buffer, int index, int count) => WriteAsync(new string(buffer, index, count));

            /// <inheritdoc/>
            public override Task WriteAsync(string? value)
            {
                var messageText = CreateMessage(value);
                return messageText is not null ? _writer.WriteAsync(messageText) : Task.CompletedTask;
            }

            /// <inheritdoc/>
            public override Task WriteAsync(ReadOnlyMemory<char> buffer, CancellationToken cancellationToken = default)
            {
                // The span is copied into a string so that the same formatting applies as for
                // synchronous writes.
                var messageText = CreateMessage(new string(buffer.Span));
                return messageText is not null ? _writer.WriteAsync(messageText.AsMemory(), cancellationToken) : Task.CompletedTask;
            }

            /// <inheritdoc/>
            public override void WriteLine() { }

            /// <inheritdoc/>
            public override Task WriteLineAsync() { return Task.CompletedTask; }

            /// <inheritdoc/>
            public override Task WriteLineAsync(char value) => WriteLineAsync($"{value}");

            /// <inheritdoc/>
            public override Task WriteLineAsync(char[] buffer, int index, int count) => WriteLineAsync(new string(buffer, index, count));

            /// <inheritdoc/>
            public override Task WriteLineAsync(string? value)
            {
                // Behaves like Write: CreateMessage already supplies the line break, so no extra
                // terminator is written.
                var messageText = CreateMessage(value);
                return messageText is not null ? _writer.WriteAsync(messageText) : Task.CompletedTask;
            }

            /// <inheritdoc/>
            public override Task WriteLineAsync(ReadOnlyMemory<char> buffer, CancellationToken cancellationToken = default)
            {
                var messageText = CreateMessage(new string(buffer.Span));
                return messageText is not null ? _writer.WriteLineAsync(messageText.AsMemory(), cancellationToken) : Task.CompletedTask;
            }

            /// <inheritdoc/>
            protected override void Dispose(bool disposing)
            {
                // Restores the console writer captured at construction exactly once; base.Dispose
                // does not touch _writer, so the shared file writer stays open for its owner.
                lock (_isDisposedLock)
                {
                    if (!_isDisposed)
                    {
                        if (_error) Console.SetError(_console); else Console.SetOut(_console);
                        _isDisposed = true;

                        base.Dispose(disposing);
                    }
                }
            }
#endregion
        }
        #endregion
    }
}
