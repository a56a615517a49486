namespace Internals.DotNet;

using System;
using System.Collections.Generic;
using System.Diagnostics;

// See the following documentation for more information: https://docs.microsoft.com/en-us/dotnet/standard/frameworks

/// <summary>
/// Identifies a .NET target framework.
/// </summary>
internal sealed class TargetFrameworkMoniker
{
    /// <summary>
    /// Initial unified version.
    /// </summary>
    public static readonly Version InitialUnifiedVersion = new(5, 0);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const string VersionPrefix = "Version=v";

    /// <summary>
    /// Identifies the .NET Framework.
    /// </summary>
    public const string NetFramework = "net";

    /// <summary>
    /// Identifies the .NET Core release.
    /// </summary>
    public const string NetCoreApp = "netcoreapp";

    /// <summary>
    /// Identifies the .NET Standard release.
    /// </summary>
    public const string NetStandard = "netstandard";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Dictionary<string, TargetFramework> s_targetFrameworkNames = new()
    {
        { NetStandard, TargetFramework.NetStandard },
        { NetCoreApp, TargetFramework.NetCoreApp },
        { NetFramework, TargetFramework.NetFramework }
    };

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Dictionary<string, TargetFramework> s_targetFrameworkDisplayNames = new()
    {
        { ".NETStandard", TargetFramework.NetStandard },
        { ".NETCoreApp", TargetFramework.NetCoreApp },
        { ".NETFramework", TargetFramework.NetFramework },
    };

    private TargetFrameworkMoniker(TargetFramework targetFramework, Version version)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(version);

        // Any version from 5.0 on is stored as NetCoreApp, whatever prefix was parsed, e.g.
        // "net8.0" gives NetCoreApp 8.0.
        TargetFramework = (version < InitialUnifiedVersion) ? targetFramework : TargetFramework.NetCoreApp;

        Version = version;
    }

    /// <summary>
    /// Gets the target framework.
    /// </summary>
    public TargetFramework TargetFramework
    {
        get;
    }

    /// <summary>
    /// Gets the version.
    /// </summary>
    public Version Version
    {
        get;
    }

    /// <summary>
    /// Gets the identifier name.
    /// </summary>
    public string Name
    {
        get
        {
            var name = (TargetFramework) switch
            {
                TargetFramework.NetStandard => NetStandard,
                TargetFramework.NetCoreApp => (Version < InitialUnifiedVersion) ? NetCoreApp : NetFramework,
                TargetFramework.NetFramework => NetFramework,
                _ => throw new InvalidOperationException($"Unknown .NET target framework: {TargetFramework}")
            };

            return name;
        }
    }

    /// <summary>
    /// Tries to parse specified input.
    /// </summary>
    /// <param name="input">Input.</param>
    /// <param name="targetFramework">Identified .NET target framework.</param>
    public static bool TryParse(string? input, out TargetFrameworkMoniker? targetFramework)
    {
        if (!string.IsNullOrEmpty(input))
        {
            // "netstandard" and "netcoreapp" both start with "net", so they must be tried before
            // "net"; this depends on the dictionary giving its entries back in insertion order.
            foreach (var item in s_targetFrameworkNames)
            {
                var name = item.Key;

                if (input.StartsWith(name, StringComparison.Ordinal))
                {
                    // A prefix match followed by text that is not a version stops the search, so
                    // "net" is not tried after a failed "netcoreapp".
                    var suffix = input.Substring(name.Length);

                    // .NET Framework versions may be written without dots, e.g. "net472" is 4.7.2.
                    if (item.Value is TargetFramework.NetFramework && suffix.IndexOf('.') < 0)
                    {
                        suffix = string.Join(".", suffix.ToCharArray());
                    }

                    if (!Version.TryParse(suffix, out var version))
                    {
                        break;
                    }

                    targetFramework = new TargetFrameworkMoniker(item.Value, version);

                    return true;
                }
            }
        }

        targetFramework = null;

        return false;
    }

    #region object Members

    /// <inheritdoc/>
    public override string ToString()
    {
        if (TargetFramework is TargetFramework.NetFramework)
        {
            var version = Version.ToString();

            // Versions below 5.0 are written without dots, e.g. 4.7.2 gives "net472".
            return $"{NetFramework}{version.Replace(".", string.Empty)}";
        }

        // e.g. NetCoreApp 3.1 gives "netcoreapp3.1" and NetCoreApp 8.0 gives "net8.0".
        return $"{Name}{Version}";
    }

    #endregion
}
