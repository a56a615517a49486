#if !NETCOREAPP
namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates that a struct is a read-only struct.</summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="IsReadOnlyAttribute"/> class.</summary>
        public IsReadOnlyAttribute()
        {
        }
    }
}
#endif
