/*
 * Empty marker attribute declared in the namespace where the C# compiler looks for it.
 */
using JetBrains.Annotations;
using System;

#pragma warning disable IDE0040
namespace Microsoft.CodeAnalysis
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
