using System.ComponentModel;
using System.Diagnostics;

namespace Internals.DotNet
{
    /// <summary>
    /// Defines the categories of frameworks that conform to the .NET specification.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode]
    [DebuggerDisplay("{ToString()}")]
    internal enum TargetFramework
    {
        /// <summary>
        /// Default value when no framework category is known.
        /// </summary>
        None = 0,
        NetStandard = 1,
        NetCoreApp = 2,
        NetFramework = 3
    }
}
