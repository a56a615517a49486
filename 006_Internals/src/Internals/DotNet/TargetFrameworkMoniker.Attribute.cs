#nullable enable
namespace Internals.DotNet
{
    using System;

    internal sealed partial class TargetFrameworkMoniker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetFrameworkMoniker"/> class from the two fragments of a <c>TargetFrameworkAttribute</c>.
        /// </summary>
        /// <param name="identifier">The framework's display name, e.g. ".NETCoreApp".</param>
        /// <param name="version">The version fragment, e.g. "Version=v8.0".</param>
        /// <exception cref="ArgumentException"><paramref name="identifier" /> is unknown or <paramref name="version" /> has an invalid format.</exception>
        public TargetFrameworkMoniker(string identifier, string version)
            : this(
                  s_targetFrameworkDisplayNames.TryGetValue(identifier.ThrowIfNullOrEmpty().Trim(), out var targetFramework) ? targetFramework : throw new ArgumentException($"Unknown .NET target framework: {identifier}", nameof(identifier)),
                  version.ThrowIfNullOrEmpty().Trim().StartsWith(VersionPrefix, StringComparison.Ordinal) && Version.TryParse(version.Trim().AsSpan(VersionPrefix.Length), out var parsedVersion) ? parsedVersion : throw new ArgumentException($"Invalid .NET target framework version: {version}", nameof(version)))
        {
        }
    }
}
