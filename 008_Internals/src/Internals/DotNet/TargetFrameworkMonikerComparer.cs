/*
 * Orders target framework monikers by version first and, only when versions are equal, by the
 * numeric value of their TargetFramework kind; one shared instance is exposed through Default.
 */
namespace Internals.DotNet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    ///   Provides a comparison between two types of <see cref="TargetFrameworkMoniker" />.
    /// </summary>
    internal sealed class TargetFrameworkMonikerComparer : Comparer<TargetFrameworkMoniker>
    {
        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Comparer<Version> s_versionComparer = Comparer<Version>.Default;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Comparer<TargetFramework> s_targetFrameworkTypeComparer = Comparer<TargetFramework>.Default;

        #endregion Private Fields

        #region Private Constructors

        private TargetFrameworkMonikerComparer()
        {
        }

        #endregion Private Constructors

        #region Public Properties

        /// <summary>
        /// The constructor is private, so this singleton is the only instance.
        /// </summary>
        public static Comparer<TargetFrameworkMoniker> Default { get; } = new TargetFrameworkMonikerComparer();

        #endregion Public Properties

        #region Public Methods

        public override int Compare(
            TargetFrameworkMoniker? x,
            TargetFrameworkMoniker? y)
        {
            // Two nulls compare equal, but a null paired with a non-null moniker is rejected
            // instead of being sorted first.
            if (null == x)
            {
                if (null == y)
                {
                    return 0;
                }
                else
                {
                    throw new ArgumentNullException(nameof(x));
                }
            }
            else
            {
                y.ThrowIfNull(nameof(y));
            }

            // A moniker with version 2.0 sorts before one with 4.8, whatever their kinds.
            int versionResult = s_versionComparer.Compare(x.Version, y!.Version);

            if (versionResult != 0)
            {
                return versionResult;
            }

            // Equal versions fall back to the enum values, so at version 2.0 NetStandard (1) sorts
            // before NetCoreApp (2).
            return s_targetFrameworkTypeComparer.Compare(x.TargetFramework, y.TargetFramework);
        }

        #endregion Public Methods
    }
}
