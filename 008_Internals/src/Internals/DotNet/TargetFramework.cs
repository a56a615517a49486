namespace Internals.DotNet
{
    /// <summary>
    ///   Represents the target framework of an assembly.
    /// </summary>
    /// <remarks>
    ///   This type considers the target framework moniker only up to parts of the version
    ///   without the optional needed profile.
    /// </remarks>
    internal enum TargetFramework
    {
        /// <summary>
        ///   An unknown or unset target framework.
        ///   This field has a value of <c>0</c>.
        /// </summary>
        None = 0,

        /// <summary>
        ///   Represents the 'netstandard' identifier.
        ///   This field constant has a value of <c>1</c>.
        /// </summary>
        NetStandard = 1,

        /// <summary>
        ///   Represents the 'netcoreapp' identifier.
        ///   This field constant has a value of <c>2</c>.
        /// </summary>
        /// <remarks>
        ///   Starting with .NET 5, the 'netcoreapp' identifier is no longer used.
        /// </remarks>
        NetCoreApp = 2,

        /// <summary>
        ///   Represents the 'net' identifier.
        ///   This field constant has a value of <c>3</c>.
        /// </summary>
        /// <remarks>
        ///   Starting with .NET 5, the 'netcoreapp' identifier is no longer used. Use the 'net' identifier instead.
        /// </remarks>
        NetFramework = 3
    }
}
