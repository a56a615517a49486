namespace Internals.DotNet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;

    /// <summary>
    ///   Represents a .NET target framework moniker, which is a succinct string representation of a target framework.
    /// </summary>
    /// <remarks>
    ///   While target framework monikers can have many different formats, the canonical format has three components:
    ///   <list type="bullet">
    ///     <item>
    ///       <c>a framework identifier</c>
    ///     </item>
    ///     <item>
    ///       <c>a version</c>
    ///     </item>
    ///     <item>
    ///       <c>a profile</c> (this is optional)
    ///     </item>
    ///   </list>
    ///   For example:
    ///   <list type="bullet">
    ///     <item>
    ///       <c>netstandard2.0</c>
    ///     </item>
    ///     <item>
    ///       <c>netcoreapp3.1</c>
    ///     </item>
    ///     <item>
    ///       <c>net48</c>
    ///     </item>
    ///   </list>
    /// </remarks>
    internal sealed class TargetFrameworkMoniker
    {
        #region Public Fields

        /// <summary>
        ///   Gets the first unified .NET version, i.e. <list type="bullet">
        ///     <item>
        ///       <c>.NET (Core) 5.0 and above</c>
        ///     </item>
        ///   </list>
        /// </summary>
        public static readonly Version InitialUnifiedVersion = new Version(5, 0);

        #endregion Public Fields

        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
#pragma warning disable SA1203 // Constants must appear before fields
        private static readonly Dictionary<string, TargetFramework> s_targetFrameworkNames = new Dictionary<string, TargetFramework>
        {
            ["netstandard"] = TargetFramework.NetStandard,
            ["netcoreapp"] = TargetFramework.NetCoreApp,
            ["net"] = TargetFramework.NetFramework
        };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<string, TargetFramework> s_targetFrameworkDisplayNames = new Dictionary<string, TargetFramework>
        {
            [".NETStandard"] = TargetFramework.NetStandard,
            [".NETCoreApp"] = TargetFramework.NetCoreApp,
            [".NETFramework"] = TargetFramework.NetFramework
        };
#pragma warning restore SA1203 // Constants must appear before fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string VersionPrefix = "Version=v";

        /// <summary>
        ///   Represents the 'net' identifier.
        /// </summary>
        /// <remarks>
        ///   Starting with .NET 5, the 'netcoreapp' identifier is no longer used. Use the 'net' identifier instead.
        /// </remarks>
        public const string NetFramework = "net";

        /// <summary>
        ///   Represents the 'netcoreapp' identifier.
        /// </summary>
        /// <remarks>
        ///   Starting with .NET 5, the 'netcoreapp' identifier is no longer used. Use the 'net' identifier instead.
        /// </remarks>
        public const string NetCoreApp = "netcoreapp";

        /// <summary>
        ///   Represents the 'netstandard' identifier.
        /// </summary>
        public const string NetStandard = "netstandard";

        #endregion Private Fields

        #region Private Constructors

        private TargetFrameworkMoniker(
            TargetFramework targetFramework,
            Version version)
        {
            // The version is checked first because the comparison below with InitialUnifiedVersion
            // needs a value.
            version.ThrowIfNull(nameof(version));

            // Since .NET 5.0 the version is unified between .NET Core and .NET Framework,
            // hence, they are converted to the unified .NET type.
            TargetFramework = version < InitialUnifiedVersion
                ? targetFramework
                : TargetFramework.NetCoreApp;

            // The version is kept as given, so a netcoreapp 5.0 and a net 5.0 moniker become equal
            // in both fields.
            Version = version;
        }

        #endregion Private Constructors

        #region Public Properties

        public TargetFramework TargetFramework
        {
            get;
        }

        public Version Version
        {
            get;
        }

        public string Name
        {
            get
            {
                // NetCoreApp below 5.0 is named "netcoreapp"; from 5.0 on it is named "net",
                // matching the unified naming.
                return TargetFramework switch
                {
                    TargetFramework.NetStandard => NetStandard,
                    TargetFramework.NetCoreApp => Version < InitialUnifiedVersion ? NetCoreApp : NetFramework,
                    TargetFramework.NetFramework => NetFramework,
                    _ => throw new InvalidOperationException($"Unknown .NET target framework: {TargetFramework}")
                };
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        ///   Tries to convert the specified target framework name into the equivalent target framework moniker.
        /// </summary>
        /// <param name="input">
        ///   The specified target framework name.
        /// </param>
        /// <param name="targetFramework">
        ///   This is the value returned by this method.
        /// </param>
        /// <returns>
        ///   This method returns <c>true</c> if the value of the <paramref name="input" /> is successfully converted
        ///   into the equivalent target framework moniker; otherwise, output will be <c>null</c>.
        /// </returns>
        /// <remarks>
        ///   The <paramref name="input" /> may have one of the following formats:
        ///   <list type="bullet">
        ///     <item>
        ///       <c>.NETStandard,Version=vM.m</c>
        ///     </item>
        ///     <item>
        ///       <c>.NETCoreApp,Version=vM.m</c>
        ///     </item>
        ///     <item>
        ///       <c>.NETFramework,Version=vM.m</c>
        ///     </item>
        ///     <item>
        ///       <c>netstandardM.m</c>
        ///     </item>
        ///     <item>
        ///       <c>netcoreappM.m</c>
        ///     </item>
        ///     <item>
        ///       <c>netMMm</c>
        ///     </item>
        ///   </list>
        ///   To create items programmatically use the <see cref="TargetFrameworkMoniker(TargetFramework,Version)" /> instead.
        /// </remarks>
        public static bool TryParse(
            string input,
            out TargetFrameworkMoniker? targetFramework)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // The display-name form, for example ".NETFramework,Version=v4.8".
                int commaIndex = input.IndexOf(',');

                if (commaIndex > 0
                    && s_targetFrameworkDisplayNames.TryGetValue(input.Substring(0, commaIndex), out TargetFramework displayFramework))
                {
                    string versionPart = input.Substring(commaIndex + 1);

                    if (versionPart.StartsWith(VersionPrefix, StringComparison.Ordinal)
                        && Version.TryParse(versionPart.Substring(VersionPrefix.Length), out Version? displayVersion))
                    {
                        targetFramework = new TargetFrameworkMoniker(displayFramework, displayVersion);
                        return true;
                    }
                }

                // Dictionary order decides which prefix is tried first; "net" is a prefix of the
                // other two names, so it must come after them or "netstandard2.0" would be read as
                // "net" plus "standard2.0".
                foreach (KeyValuePair<string, TargetFramework> keyValuePair in s_targetFrameworkNames)
                {
                    string name = keyValuePair.Key;

                    if (input.StartsWith(name, StringComparison.Ordinal))
                    {
                        // A failed version parse stops the search instead of trying shorter
                        // prefixes. The compact "net48" form is read one digit per component.
                        string versionText = input.Substring(name.Length);

                        if (keyValuePair.Value == TargetFramework.NetFramework && versionText.IndexOf('.') < 0)
                        {
                            versionText = string.Join(".", versionText.ToCharArray());
                        }

                        if (!Version.TryParse(versionText, out Version? version))
                        {
                            break;
                        }

                        // For example "netcoreapp3.1" gives NetCoreApp with version 3.1, and
                        // "net5.0" maps to NetCoreApp because the version is at least 5.0.
                        targetFramework = new TargetFrameworkMoniker(keyValuePair.Value, version);
                        return true;
                    }
                }
            }

            targetFramework = null;
            return false;
        }

        /// <summary>
        ///   Converts the value of this target framework moniker to its equivalent string representation.
        /// </summary>
        /// <returns>
        ///   The target framework moniker, for example <c>net5.0</c>.
        /// </returns>
        public override string ToString()
        {
            // Only versions below 5.0 keep NetFramework, and these are written without dots, for
            // example 4.8 as "net48".
            if (TargetFramework == TargetFramework.NetFramework)
            {
                string version = Version.ToString();

                return $"{NetFramework}{version.Replace(".", string.Empty)}";
            }

            // For example NetCoreApp 3.1 gives "netcoreapp3.1" and NetCoreApp 6.0 gives "net6.0".
            return $"{Name}{Version}";
        }

        #endregion Public Methods
    }
}
