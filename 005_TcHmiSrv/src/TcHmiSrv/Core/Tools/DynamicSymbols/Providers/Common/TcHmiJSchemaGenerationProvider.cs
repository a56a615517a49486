/*
 * Replaces a type's schema with a stub whose only content is a $ref entry. The entry points at a
 * reference of the form "tchmi:" + Namespace + the helper's output. That output is built from the
 * subclass's definition name and EscapeUri of the unwrapped generator, and this replaces the base
 * class's schema-id reference.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal abstract class TcHmiJSchemaGenerationProvider<TProvider> : TypeJSchemaGenerationProvider<TProvider>
        where TProvider : new()
    {
        protected abstract string Namespace { get; }

        protected sealed override string GenerateReference(System.Type objectType, JSchemaGenerator generator)
            => string.Concat("tchmi:", Namespace, JsonSchemaReferenceHelper.CreateReference(GetDefinition(objectType), EscapeUri(Unwrap(generator))));

        protected sealed override JSchema? GenerateSchema(System.Type objectType, JSchemaGenerator generator)
        {
            JSchema schemaResult = new JSchema();
            // The reference is stored as a literal $ref key in ExtensionData, and no other schema
            // keywords are set on the stub.
            schemaResult.ExtensionData["$ref"] = GenerateReference(objectType, generator);
            return schemaResult;
        }

        protected abstract string GetDefinition(System.Type objectType);
    }
}
