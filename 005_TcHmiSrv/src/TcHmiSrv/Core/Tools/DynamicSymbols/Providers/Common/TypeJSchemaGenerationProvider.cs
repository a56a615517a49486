/*
 * Base for schema providers that decide by object type alone and can stamp each schema they
 * produce with an id. The context-based CanGenerateSchema takes the context's ObjectType and
 * defers to the type-based overload that subclasses implement. GetSchema calls the subclass's
 * GenerateSchema and then sets the schema's Id from GenerateReference, but only if definitions are
 * enabled, the schema is non-null and the generator's SchemaReferenceHandling includes Objects.
 * The default reference combines GenerateSchemaId for the type with EscapeUri of the unwrapped
 * TcHmiJSchemaGenerator.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using System.Diagnostics;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal abstract class TypeJSchemaGenerationProvider<TProvider> : DefaultJSchemaGenerationProvider<TProvider>, ITypeJSchemaGenerationProvider
        where TProvider : new()
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _createDefinition;

        protected TypeJSchemaGenerationProvider(bool createDefinition)
            => _createDefinition = createDefinition;

        protected TypeJSchemaGenerationProvider()
            : this(false) { }

        public override sealed bool CanGenerateSchema(JSchemaTypeGenerationContext context)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(context, nameof(context));

            return CanGenerateSchema(context.ObjectType);
        }

        public abstract bool CanGenerateSchema(System.Type objectType);

        protected override sealed JSchema? GetSchema(System.Type objectType, JSchemaGenerator generator)
        {
            JSchema? result = GenerateSchema(objectType, generator);

            if (_createDefinition && result != null && generator.SchemaReferenceHandling.HasFlag(SchemaReferenceHandling.Objects))
                result.Id = CreateUri(GenerateReference(objectType, generator));

            return result;
        }

        protected abstract JSchema? GenerateSchema(System.Type objectType, JSchemaGenerator generator);

        protected override string GenerateReference(System.Type objectType, JSchemaGenerator generator)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(objectType, nameof(objectType));

            TcHmiJSchemaGenerator hmiGenerator = Unwrap(generator);
            return JsonSchemaReferenceHelper.CreateReference(GenerateSchemaId(hmiGenerator, objectType), EscapeUri(hmiGenerator));
        }
    }
}
