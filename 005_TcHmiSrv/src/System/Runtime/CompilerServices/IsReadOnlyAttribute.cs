/*
 * Empty attribute placed in the namespace where the compiler looks for the read-only marker.
 */
using JetBrains.Annotations;
using System;

#pragma warning disable IDE0040
namespace System.Runtime.CompilerServices {

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
internal sealed class IsReadOnlyAttribute : Attribute
{
}

}
