using System;

namespace Internals.Json.System.Converters.Collections;

/// <summary>Only marks parameters for a null check; it checks nothing itself.</summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
internal sealed class NullCheckAttribute : Attribute
{
    public NullCheckAttribute(int index = 0) {}
}
