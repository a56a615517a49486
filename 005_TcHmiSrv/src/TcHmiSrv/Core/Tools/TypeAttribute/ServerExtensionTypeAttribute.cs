using System;
namespace TcHmiSrv.Core.Tools.TypeAttribute
{
    /// <summary>
    /// Assembly attribute to specify the main type of the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ServerExtensionTypeAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// Gets the type specified for the attribute. This type is the main extension type in the assembly.
        /// </summary>
        public Type Type { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerExtensionTypeAttribute"/> class.
        /// </summary>
        public ServerExtensionTypeAttribute(Type type)
        {
            // A null type is rejected so that Type is never null once the attribute is
            // constructed.
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }
        #endregion
    }
}
