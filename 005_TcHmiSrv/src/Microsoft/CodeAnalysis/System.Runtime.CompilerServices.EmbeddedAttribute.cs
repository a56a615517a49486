/*
 * Declares an empty, sealed, internal attribute type, with warnings MA0048 and CS1591 suppressed
 * around it.
 */
#pragma warning disable MA0048, CS1591

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        // MARK: Constructors
        public EmbeddedAttribute() { }
    }
}

#pragma warning restore MA0048, CS1591
