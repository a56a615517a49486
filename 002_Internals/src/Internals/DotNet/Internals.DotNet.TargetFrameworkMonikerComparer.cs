/*
 * Orders target framework monikers by Version first and uses the TargetFramework enum value only
 * to break ties. For example, netcoreapp3.1 (3.1) sorts before net472 (4.7.2) whatever its family.
 * A single shared instance is available through Default.
 */
namespace Internals.DotNet;

using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Compares unified .NET target frameworks.
/// </summary>
internal sealed class TargetFrameworkMonikerComparer : Comparer<TargetFrameworkMoniker>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Comparer<Version?> s_versionComparer = Comparer<Version?>.Default;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly Comparer<TargetFramework> s_targetFrameworkTypeComparer = Comparer<TargetFramework>.Default;

    private TargetFrameworkMonikerComparer()
    {
    }

    public static Comparer<TargetFrameworkMoniker> Default { get; } = new TargetFrameworkMonikerComparer();

    #region Comparer<TargetFrameworkMoniker> Members

    /// <inheritdoc/>
    public override int Compare(TargetFrameworkMoniker? x, TargetFrameworkMoniker? y)
    {
        // Same pointers?
        if (x is null)
        {
            // Two null values compare as equal, but a null paired with a non-null value throws.
            if (y is null)
            {
                return 0;
            }

            throw new ArgumentNullException(nameof(x));
        }

        // Check y
        ArgumentNullExceptionExtensions.ThrowIfNull(y);

        // Compares only the numbers, so 2.0 against 2.1 decides the order no matter which
        // framework each belongs to.
        var result = s_versionComparer.Compare(x.Version, y.Version);

        if (result != 0)
        {
            return result;
        }

        // When versions are equal, the order follows the enum's underlying values.
        return s_targetFrameworkTypeComparer.Compare(x.TargetFramework, y.TargetFramework);
    }

    #endregion
}
