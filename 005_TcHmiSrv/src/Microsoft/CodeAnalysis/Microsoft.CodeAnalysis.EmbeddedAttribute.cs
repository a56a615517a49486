namespace Microsoft.CodeAnalysis
{
#if !NETCOREAPP
    /// <summary>
    /// Marks a type that is embedded in this assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
#endif
}
