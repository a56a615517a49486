/*
 * Declares an empty, sealed, internal attribute type in System.Runtime.CompilerServices, with two
 * warnings suppressed.
 */
#pragma warning disable MA0048, CS1591

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : System.Attribute
    {
        // MARK: Constructors
        public IsReadOnlyAttribute() { }
    }
}

#pragma warning restore MA0048, CS1591
