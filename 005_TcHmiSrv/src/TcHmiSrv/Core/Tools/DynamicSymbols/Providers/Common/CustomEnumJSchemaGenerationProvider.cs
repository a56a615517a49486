/*
 * Enum provider bound to one enum type T: the constructor passes typeof(T), so CanGenerateSchema
 * accepts only T.
 */
namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal class CustomEnumJSchemaGenerationProvider<T> : EnumJSchemaGenerationProvider<CustomEnumJSchemaGenerationProvider<T>>
    {
        #region Constructors

        public CustomEnumJSchemaGenerationProvider() : base(typeof(T))
        {
        }

        #endregion
    }
}
