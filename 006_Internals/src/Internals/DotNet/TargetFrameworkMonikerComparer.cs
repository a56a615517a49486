#nullable enable
namespace Internals.DotNet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using CompilerGeneratedAttribute = System.Runtime.CompilerServices.CompilerGeneratedAttribute;

    /// <summary>
    /// Compares two <see cref="TargetFrameworkMoniker"/> instances.
    /// </summary>
    [CompilerGenerated]
    internal sealed class TargetFrameworkMonikerComparer : Comparer<TargetFrameworkMoniker>
    {
        private TargetFrameworkMonikerComparer()
        {
        }

        /// <summary>
        /// Compares two <see cref="TargetFrameworkMoniker"/> instances and returns an indication of their relative values.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <exception cref="ArgumentNullException"><paramref name="x"/> or <paramref name="y"/> is <see langword="null"/>.</exception>
        /// <returns>A signed integer that indicates the relative values of <paramref name="x"/> and <paramref name="y"/>.</returns>
        public override int Compare(TargetFrameworkMoniker? x, TargetFrameworkMoniker? y)
        {
            // Two nulls compare as equal, while a single null on either side throws.
            if (x is null)
            {
                if (y is null)
                {
                    return 0;
                }

                throw new ArgumentNullException(nameof(x));
            }

            ArgumentNullExceptionExtensions.ThrowIfNull(y);

            // Version is compared first, so netstandard2.0 sorts before netcoreapp3.1 because 2.0
            // is lower than 3.1.
            var versionDiff = s_versionComparer.Compare(x.Version, y.Version);

            if (versionDiff != 0)
            {
                return versionDiff;
            }

            // The tie-break uses the enum's underlying values, which this code does not show.
            var targetFrameworkTypeDiff = s_targetFrameworkTypeComparer.Compare(x.TargetFramework, y.TargetFramework);

            return targetFrameworkTypeDiff;
        }

        /// <summary>
        /// The constructor is private, so this single instance is the only way to get the comparer.
        /// </summary>
        public static Comparer<TargetFrameworkMoniker> Default { get; } = new TargetFrameworkMonikerComparer();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Comparer<Version> s_versionComparer = Comparer<Version>.Default;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Comparer<TargetFramework> s_targetFrameworkTypeComparer = Comparer<TargetFramework>.Default;
    }
}
