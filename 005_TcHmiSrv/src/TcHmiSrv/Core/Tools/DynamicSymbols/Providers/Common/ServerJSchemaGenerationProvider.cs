/*
 * Maps exactly one type T to a schema reference in the "server" namespace, whose definition part
 * is the fixed Definition string.
 */
namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal abstract class ServerJSchemaGenerationProvider<T, TProvider> : TcHmiJSchemaGenerationProvider<TProvider>
        where TProvider : new()
    {
        protected override sealed string Namespace => "server";

        protected override sealed string GetDefinition(System.Type objectType)
            => Definition;

        public override sealed bool CanGenerateSchema(System.Type objectType)
            => objectType == typeof(T);

        /// <summary>
        /// Returned by GetDefinition for every matched type, because that method ignores its
        /// argument.
        /// </summary>
        protected abstract string Definition { get; }
    }
}
