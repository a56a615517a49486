// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json.Schema.Generation
{
    /// <summary>
    /// Generates a JSON schema from a .NET type: the generation providers first, then the type's
    /// contract (object, array, dictionary or primitive).
    /// </summary>
    public class JSchemaGenerator
    {
        #region Fields

        private const string DefinitionReference = "#/definitions/";

        private static readonly IContractResolver s_defaultContractResolver = new DefaultContractResolver();

        /// <summary>
        /// The providers the generation asks; a subclass may point this field at its own list.
        /// </summary>
        private IList<JSchemaGenerationProvider> _generationProviders = new List<JSchemaGenerationProvider>();

        private IContractResolver _contractResolver;

        /// <summary>
        /// Set only on the generator handed to providers: the generation it belongs to.
        /// </summary>
        private readonly Generation _generation;

        #endregion

        #region Constructors

        public JSchemaGenerator()
        {
        }

        private JSchemaGenerator(Generation generation)
        {
            _generation = generation;
        }

        #endregion

        #region Properties

        public virtual IList<JSchemaGenerationProvider> GenerationProviders => _generationProviders;

        public virtual IContractResolver ContractResolver
        {
            get => _contractResolver ?? s_defaultContractResolver;
            set => _contractResolver = value;
        }

        public virtual SchemaIdGenerationHandling SchemaIdGenerationHandling { get; set; } = SchemaIdGenerationHandling.TypeName;

        public virtual SchemaLocationHandling SchemaLocationHandling { get; set; }

        public SchemaPropertyOrderHandling SchemaPropertyOrderHandling { get; set; }

        public SchemaReferenceHandling SchemaReferenceHandling { get; set; } = SchemaReferenceHandling.Objects;

        /// <summary>
        /// Whether properties must be present (Always, AllowNull) and whether a type that can be
        /// null allows null (Default, AllowNull), unless a property says otherwise.
        /// </summary>
        public virtual Required DefaultRequired { get; set; } = Required.AllowNull;

        #endregion

        #region Methods

        public JSchema Generate(Type type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (_generation is not null)
            {
                return _generation.GenerateType(type);
            }

            Generation generation = new Generation(this);
            JSchema root = generation.GenerateType(type);
            if (SchemaLocationHandling == SchemaLocationHandling.Definitions)
            {
                generation.AddDefinitions(root);
            }
            return root;
        }

        #endregion

        /// <summary>
        /// The generator handed to providers: it carries the settings of the generator it came
        /// from (in _generator) and generates within the same generation.
        /// </summary>
        private sealed class ContextGenerator : JSchemaGenerator
        {
            private readonly JSchemaGenerator _generator;

            public ContextGenerator(JSchemaGenerator generator, Generation generation) : base(generation)
            {
                _generator = generator;
                _generationProviders = generator._generationProviders;
                ContractResolver = generator.ContractResolver;
                SchemaIdGenerationHandling = generator.SchemaIdGenerationHandling;
                SchemaLocationHandling = generator.SchemaLocationHandling;
                SchemaPropertyOrderHandling = generator.SchemaPropertyOrderHandling;
                SchemaReferenceHandling = generator.SchemaReferenceHandling;
                DefaultRequired = generator.DefaultRequired;
            }
        }

        /// <summary>
        /// One run of Generate: each type's schema is made once, so a type met again gets the same
        /// schema object (inside itself, a stand-in for it), which the writer refers to by "$id".
        /// </summary>
        private sealed class Generation
        {
            private readonly JSchemaGenerator _generator;
            private readonly ContextGenerator _contextGenerator;
            private readonly Dictionary<Type, JSchema> _schemas = new Dictionary<Type, JSchema>();
            private readonly HashSet<JSchema> _open = new HashSet<JSchema>();
            private readonly HashSet<(JSchemaGenerationProvider, Type)> _asking = new HashSet<(JSchemaGenerationProvider, Type)>();

            public Generation(JSchemaGenerator generator)
            {
                _generator = generator;
                _contextGenerator = new ContextGenerator(generator, this);
            }

            private bool AllowsNull => _generator.DefaultRequired == Required.Default || _generator.DefaultRequired == Required.AllowNull;

            public JSchema GenerateType(Type type)
            {
                if (_schemas.TryGetValue(type, out JSchema schema))
                {
                    // A type met inside itself gets a schema standing for its own.
                    return _open.Contains(schema) ? new JSchema { Reference = schema } : schema;
                }

                JSchemaTypeGenerationContext context = new JSchemaTypeGenerationContext(type, _contextGenerator);
                foreach (JSchemaGenerationProvider provider in _generator._generationProviders.ToList())
                {
                    // A provider that asks for its own type again gets the generator's own rules.
                    if (provider is null || _asking.Contains((provider, type)) || !provider.CanGenerateSchema(context))
                    {
                        continue;
                    }
                    _asking.Add((provider, type));
                    try
                    {
                        schema = provider.GetSchema(context);
                    }
                    finally
                    {
                        _asking.Remove((provider, type));
                    }
                    if (schema is not null)
                    {
                        return _schemas[type] = schema;
                    }
                }
                return _schemas[type] = GenerateContract(type);
            }

            private JSchema Register(Type type, JSchema schema, SchemaReferenceHandling handling)
            {
                if (handling != SchemaReferenceHandling.None && _generator.SchemaReferenceHandling.HasFlag(handling) && _generator.SchemaIdGenerationHandling != SchemaIdGenerationHandling.None)
                {
                    string id = _generator.SchemaIdGenerationHandling switch
                    {
                        SchemaIdGenerationHandling.TypeName => type.Name,
                        SchemaIdGenerationHandling.FullTypeName => type.FullName,
                        _ => type.AssemblyQualifiedName,
                    };
                    schema.Id = new Uri(id, UriKind.RelativeOrAbsolute);
                }
                // Registered before its parts are made, so a part of the same type finds it.
                _open.Add(schema);
                return _schemas[type] = schema;
            }

            private JSchema GenerateContract(Type type)
            {
                if (Nullable.GetUnderlyingType(type) is Type underlyingType)
                {
                    // The underlying type's schema is shared, so null is allowed beside it.
                    JSchema underlying = GenerateType(underlyingType);
                    return AllowsNull ? new JSchema { AnyOf = { underlying, new JSchema { Type = JSchemaType.Null } } } : underlying;
                }
                if (type == typeof(object))
                {
                    return new JSchema();
                }

                JSchemaType nullType = AllowsNull && !type.IsValueType ? JSchemaType.Null : JSchemaType.None;
                JsonContract contract = _generator.ContractResolver.ResolveContract(type);
                switch (contract)
                {
                    case JsonArrayContract arrayContract:
                    {
                        JSchema schema = Register(type, new JSchema { Type = JSchemaType.Array | nullType }, SchemaReferenceHandling.Arrays);
                        schema.Items.Add(GenerateType(arrayContract.CollectionItemType ?? typeof(object)));
                        _open.Remove(schema);
                        return schema;
                    }
                    case JsonDictionaryContract dictionaryContract:
                    {
                        // Dictionaries get no "$id" of their own: their key is not part of the type's name.
                        JSchema schema = Register(type, new JSchema { Type = JSchemaType.Object | nullType }, SchemaReferenceHandling.None);
                        schema.AdditionalProperties = GenerateType(dictionaryContract.DictionaryValueType ?? typeof(object));
                        _open.Remove(schema);
                        return schema;
                    }
                    case JsonObjectContract objectContract:
                    {
                        JSchema schema = Register(type, new JSchema { Type = JSchemaType.Object | nullType }, SchemaReferenceHandling.Objects);
                        IEnumerable<JsonProperty> properties = objectContract.Properties.Where(property => !property.Ignored);
                        if (_generator.SchemaPropertyOrderHandling == SchemaPropertyOrderHandling.Alphabetical)
                        {
                            properties = properties.OrderBy(property => property.PropertyName, StringComparer.Ordinal);
                        }
                        foreach (JsonProperty property in properties)
                        {
                            schema.Properties[property.PropertyName] = GenerateType(property.PropertyType);
                            Required required = property.IsRequiredSpecified ? property.Required : _generator.DefaultRequired;
                            if (required == Required.Always || required == Required.AllowNull)
                            {
                                schema.Required.Add(property.PropertyName);
                            }
                        }
                        _open.Remove(schema);
                        return schema;
                    }
                    case JsonPrimitiveContract:
                        return GeneratePrimitive(type, nullType);
                    default:
                        // Linq, dynamic and serializable contracts may hold any JSON.
                        return new JSchema();
                }
            }

            private static JSchema GeneratePrimitive(Type type, JSchemaType nullType)
            {
                JSchema schema = new JSchema();
                if (type.IsEnum)
                {
                    schema.Type = JSchemaType.Integer | nullType;
                    foreach (object value in Enum.GetValues(type))
                    {
                        schema.Enum.Add(JToken.FromObject(value));
                    }
                    return schema;
                }
                schema.Type = nullType | Type.GetTypeCode(type) switch
                {
                    TypeCode.Boolean => JSchemaType.Boolean,
                    TypeCode.SByte or TypeCode.Byte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32
                        or TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 => JSchemaType.Integer,
                    TypeCode.Single or TypeCode.Double or TypeCode.Decimal => JSchemaType.Number,
                    _ when type == typeof(System.Numerics.BigInteger) => JSchemaType.Integer,
                    // Char, string, dates, times, Guid, Uri and byte arrays are written as strings.
                    _ => JSchemaType.String,
                };
                return schema;
            }

            /// <summary>
            /// Puts every schema with an "$id" (but the root) under the root's "definitions": each
            /// as its JSON, carrying the schema object itself, so it can be cast back to JSchema.
            /// </summary>
            public void AddDefinitions(JSchema root)
            {
                List<JSchema> schemas = _schemas.Values.Distinct(ReferenceEqualityComparer.Instance).Cast<JSchema>()
                    .Where(schema => schema.Id is not null && !ReferenceEquals(schema, root)).ToList();
                if (schemas.Count == 0)
                {
                    return;
                }

                JObject definitions = root.ExtensionData.TryGetValue("definitions", out JToken existing) && existing is JObject existingObject
                    ? existingObject
                    : new JObject();
                JSchemaWriterSettings settings = new JSchemaWriterSettings { ExternalSchemas = schemas.Select(schema => new ExternalSchema(schema)).ToList() };
                foreach (JSchema schema in schemas)
                {
                    // A "#/definitions/name" id is found under "name", so its references resolve.
                    string key = schema.Id.OriginalString;
                    key = key.StartsWith(DefinitionReference, StringComparison.Ordinal) ? key.Substring(DefinitionReference.Length) : key;
                    if (definitions.ContainsKey(key))
                    {
                        continue;
                    }
                    JObject definition = JObject.Parse(schema.ToString(settings));
                    definition.AddAnnotation(schema);
                    definitions.Add(key, definition);
                }
                root.ExtensionData["definitions"] = definitions;
            }
        }
    }
}
