/*
 * Declares a sealed attribute holding nullability flags as a byte array, built either from one
 * byte or from a whole array.
 */
#pragma warning disable MA0048, CS1591

namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Parameter | System.AttributeTargets.Property | System.AttributeTargets.ReturnValue | System.AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : System.Attribute
    {
        // MARK: Constructors
        public NullableAttribute(byte d)
        {
            // A single byte is wrapped in a one-element array, so both constructors store the same
            // shape.
            this.NullableFlags = new byte[] { d };
        }

        public NullableAttribute(byte[] d)
        {
            // The array is stored by reference, not copied.
            this.NullableFlags = d;
        }
    }
}

#pragma warning restore MA0048, CS1591
