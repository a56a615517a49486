/*
 * Holds nullability flags as a byte array, in the shape the C# compiler emits for nullable
 * reference annotations.
 */
using JetBrains.Annotations;
using System;

#pragma warning disable IDE0040
namespace System.Runtime.CompilerServices {

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
internal sealed partial class NullableAttribute : Attribute
{
    /// <summary>
    /// Wraps a single byte in a one-element array, so both constructors store the same shape.
    /// </summary>
    public NullableAttribute(Byte d)
    {
        this.NullableFlags = new Byte[] { d };
    }

    /// <summary>
    /// Stores the given array reference without copying it.
    /// </summary>
    public NullableAttribute(Byte[] d)
    {
        this.NullableFlags = d;
    }
}

}
