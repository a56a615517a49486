#nullable disable

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Reserved to be used by the compiler for tracking metadata.
    /// This class should not be used by developers in source code.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.GenericParameter | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property | global::System.AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : global::System.Attribute
    {
        /// <summary>
        /// One flag per type position in metadata order; a single element applies to every
        /// position.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag is stored as a one-element array so readers always see the same shape.
        /// </summary>
        public NullableAttribute(byte d)
        {
            NullableFlags = new byte[] { d };
        }

        public NullableAttribute(byte[] d)
        {
            // NOTE: We don't validate array length/contents because this object is constructed by the compiler
            // and we don't want to add overhead for argument validation that the user can't access.
            NullableFlags = d;
        }
    }
}
