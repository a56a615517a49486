using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using Newtonsoft.Json.Serialization;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    internal sealed class ReferenceJSchemaGenerationProvider : DefaultJSchemaGenerationProvider<ReferenceJSchemaGenerationProvider>
    {
        #region Methods

        [SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "object",
            Justification = "This is a name of a function parameter - type by design objectType by language.")]
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "Caller already validated.")]
        private static Boolean IsContract<T>(Type objectType, IContractResolver resolver)
        {
            // With no resolver, the contract cannot be found, so it counts as no match.
            if (null == resolver)
            {
                return false;
            }
            var contract = resolver.ResolveContract(objectType);
            return contract is T;
        }

        private static JSchema CreateReferenceSchema(Uri reference)
        {
            var result = new JSchema();
            // The reference is stored as a raw "$ref" extension instead of the schema's own
            // reference property.
            result.ExtensionData["$ref"] = reference;
            return result;
        }

        protected override JSchema GetSchema(Type objectType, JSchemaGenerator generator)
        {
            // Object gets an empty schema, which accepts any JSON.
            if (objectType == typeof(Object))
            {
                return new JSchema();
            }

            var result = generator.Generate(objectType);
            Debug.Assert(result != null, "generator.Generate(objectType) can never be null. It just comes up null if the passed value is null!.");
            if (result != null)
            {
                var id = result.Id;
                if (id != null)
                {
                    // NOTE: This is the id of the type and is the same for all instances of this type.
                    //       It just does not reference the correct type but the underlying type.
                    //       Which in our case is not correct, we need the type reference just as it was created
                    //       containing all type arguments. Otherwise, all usages of generic types/interfaces
                    //       would all be the same, the version of its first usage (which is wrong).
                    var idString = id.ToString();
                    var realType = Type.GetType(idString);
                    // If Type.GetType cannot resolve the ID, the original ID string is kept
                    // unchanged.
                    result.Id = CreateUri(null == realType ? idString : GenerateReference(objectType, generator));

                    // NOTE: Items should really be a JSchema instance (which could hold an Id). However,
                    //       this is not the case and just some internally strange converter is used to
                    //       handle array contracts. Therefore, from inside the GetSchema method we have NO
                    //       access to the actual type of the given JSchemaGenerator.
                    //       So, we only replace the single item schema by a reference to its id.
                    if (IsContract<JsonArrayContract>(objectType, generator.ContractResolver) &&
                        generator.SchemaReferenceHandling.HasFlag(SchemaReferenceHandling.Arrays))
                    {
                        var items = result.Items;
                        // Only a single item schema is replaced; tuple-style or empty item lists
                        // stay as they are.
                        if (null != items && 1 == items.Count)
                        {
                            var itemDefinition = items[0];
                            var itemId = itemDefinition.Id;
                            if (null != itemId)
                            {
                                items[0] = CreateReferenceSchema(itemId);
                            }
                        }
                    }
                }
                else if (IsContract<JsonDictionaryContract>(objectType, generator.ContractResolver))
                {
                    // Dictionaries without an ID get one built from the closed type, including its
                    // type arguments.
                    result.Id = CreateUri(GenerateReference(objectType, generator));
                    // NOTE: See comment above about NOT having the actual type at hand.
                    //       For that reason we just handle it as we do with items above.
                    if (generator.SchemaReferenceHandling.HasFlag(SchemaReferenceHandling.Dictionaries))
                    {
                        var additionalProperties = result.AdditionalProperties;
                        if (null != additionalProperties)
                        {
                            var additionalPropertyId = additionalProperties.Id;
                            if (null != additionalPropertyId)
                            {
                                result.AdditionalProperties = CreateReferenceSchema(additionalPropertyId);
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
