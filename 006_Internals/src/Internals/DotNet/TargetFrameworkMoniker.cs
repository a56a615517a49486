#nullable enable
namespace Internals.DotNet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    using AggressiveInliningAttribute = System.Runtime.CompilerServices.MethodImplAttribute;
    using CompilerGeneratedAttribute = System.Runtime.CompilerServices.CompilerGeneratedAttribute;

    /// <summary>
    /// Describes a .NET target framework moniker.
    /// </summary>
    [CompilerGenerated]
    internal sealed partial class TargetFrameworkMoniker
    {
        /// <summary>
        /// The minimum .NET version which introduced the unified format.
        /// </summary>
        public static readonly Version InitialUnifiedVersion = new Version(5, 0);

        /// <summary>
        /// These keys are the short moniker prefixes that TryParse matches, such as "net8.0".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<string, TargetFramework> s_targetFrameworkNames = new Dictionary<string, TargetFramework>
        {
            { NetStandard, TargetFramework.NetStandard },
            { NetCoreApp, TargetFramework.NetCoreApp },
            { NetFramework, TargetFramework.NetFramework }
        };

        /// <summary>
        /// These keys are the names found in TargetFrameworkAttribute, such as ".NETCoreApp".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<string, TargetFramework> s_targetFrameworkDisplayNames = new Dictionary<string, TargetFramework>
        {
            { ".NETStandard", TargetFramework.NetStandard },
            { ".NETCoreApp", TargetFramework.NetCoreApp },
            { ".NETFramework", TargetFramework.NetFramework },
        };

        /// <summary>
        /// The text in front of the version number inside the attribute's second fragment.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string VersionPrefix = "Version=v";

        /// <summary>
        /// The argument which identifies the "legacy" .NET Framework target runtime (.NET Core 5.0+ included).
        /// </summary>
        public const string NetFramework = "net";

        /// <summary>
        /// The argument which identifies the legacy .NET Core target runtime (.NET Core 1.0-3.1).
        /// </summary>
        public const string NetCoreApp = "netcoreapp";

        /// <summary>
        /// The argument which identifies the .NET Standard target runtime.
        /// </summary>
        public const string NetStandard = "netstandard";

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetFrameworkMoniker"/> class.
        /// </summary>
        /// <param name="targetFramework">The target .NET runtime.</param>
        /// <param name="version">The version of the target .NET runtime.</param>
        /// <exception cref="ArgumentNullException"><paramref name="version" /> is <see langword="null"/>.</exception>
        private TargetFrameworkMoniker(TargetFramework targetFramework, Version version)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(version);
            // From version 5.0 on, every framework is stored as NetCoreApp, so "net8.0" becomes
            // NetCoreApp 8.0, while "net48" stays NetFramework because its parsed version is below
            // 5.0.
            TargetFramework = version < InitialUnifiedVersion ? targetFramework : TargetFramework.NetCoreApp;
            Version = version;
        }

        /// <summary>
        /// Determines if the format of the specified <paramref name="input"/> is compliant with the implemented format.
        /// </summary>
        /// <param name="input">The string to examine.</param>
        /// <param name="targetFramework">When successful, the <see cref="TargetFrameworkMoniker"/> instance the specified <paramref name="input"/> represents, otherwise <see langword="null"/>.</param>
        /// <returns><see langword="true"/> when the specified string was successfully parsed, otherwise <see langword="false"/>.</returns>
        public static bool TryParse(string? input, out TargetFrameworkMoniker? targetFramework)
        {
            // Null or empty input falls through to the failure result.
            if (!string.IsNullOrEmpty(input))
            {
                // The dictionary's enumeration order decides which key is tried first. "net" is
                // also a prefix of "netstandard" and "netcoreapp", so "net" is listed last.
                foreach (var pair in s_targetFrameworkNames)
                {
                    var key = pair.Key;

                    if (input.StartsWith(key, StringComparison.Ordinal))
                    {
                        // The rest of the string must be a dotted version, e.g. "netcoreapp3.1"
                        // leaves "3.1". A .NET Framework version without dots, such as "48" in
                        // "net48", is read one digit per component, giving 4.8.
                        var remainder = input.AsSpan(key.Length);

                        if (pair.Value == TargetFramework.NetFramework && remainder.IndexOf('.') < 0)
                        {
                            remainder = string.Join(".", remainder.ToArray()).AsSpan();
                        }

                        if (Version.TryParse(remainder, out var version))
                        {
                            targetFramework = new TargetFrameworkMoniker(pair.Value, version);
                            return true;
                        }

                        // After the first matching prefix, no shorter key is tried, so
                        // "netcoreappX" fails instead of falling through to "net".
                        break;
                    }
                }
            }

            targetFramework = default;
            return false;
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string ToString()
        {
            // .NET Framework monikers drop the dots, so version 4.7.2 gives "net472".
            if (TargetFramework == TargetFramework.NetFramework)
            {
                var version = Version.ToString();

                return NetFramework + version.Replace(".", string.Empty);
            }

            // Version.ToString prints only the components that were parsed, so 3.1 gives
            // "netcoreapp3.1" and 8.0 gives "net8.0".
            return $"{Name}{Version}";
        }

        /// <summary>
        /// Gets the .NET target framework.
        /// </summary>
        public TargetFramework TargetFramework { get; }

        /// <summary>
        /// Gets the version of the .NET runtime.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Gets the name of the specified <see cref="TargetFramework"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Unknown .NET target framework: {this.TargetFramework}</exception>
        public string Name => this.TargetFramework switch
        {
            TargetFramework.NetStandard => NetStandard,
            TargetFramework.NetCoreApp => Version < InitialUnifiedVersion ? NetCoreApp : NetFramework,
            TargetFramework.NetFramework => NetFramework,
            _ => throw new InvalidOperationException($"Unknown .NET target framework: {TargetFramework}")
        };
    }
}
