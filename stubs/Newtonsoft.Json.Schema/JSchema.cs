// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use. Keywords without a property here are kept in ExtensionData and written back as they are.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// An editable JSON schema: the keywords as properties, subschemas as JSchema objects.
    /// </summary>
    public class JSchema
    {
        #region Fields

        /// <summary>
        /// The NJsonSchema form used for validation, built on first use.
        /// </summary>
        private NJsonSchema.JsonSchema _validationSchema;

        #endregion

        #region Properties

        public Uri Id { get; set; }

        public JSchemaType? Type { get; set; }

        public JToken Default { get; set; }

        public IList<JToken> Enum { get; } = new List<JToken>();

        public IDictionary<string, JSchema> Properties { get; } = new Dictionary<string, JSchema>();

        public IList<string> Required { get; } = new List<string>();

        public IDictionary<string, JSchema> PatternProperties { get; } = new Dictionary<string, JSchema>();

        public JSchema PropertyNames { get; set; }

        public JSchema AdditionalProperties { get; set; }

        public bool AllowAdditionalProperties { get; set; } = true;

        public IList<JSchema> Items { get; } = new List<JSchema>();

        /// <summary>
        /// True when the items were given as an array (one schema per position).
        /// </summary>
        internal bool ItemsPositionValidation { get; set; }

        public JSchema AdditionalItems { get; set; }

        public bool AllowAdditionalItems { get; set; } = true;

        public JSchema Contains { get; set; }

        public JSchema If { get; set; }

        public JSchema Then { get; set; }

        public JSchema Else { get; set; }

        public JSchema Not { get; set; }

        public IList<JSchema> AllOf { get; } = new List<JSchema>();

        public IList<JSchema> AnyOf { get; } = new List<JSchema>();

        public IList<JSchema> OneOf { get; } = new List<JSchema>();

        /// <summary>
        /// Set by the generator where a schema is used inside itself: this (empty) schema stands
        /// for that one and is written as a "$ref" to it, so the graph of schemas has no cycle.
        /// </summary>
        internal JSchema Reference { get; set; }

        /// <summary>
        /// Every other keyword ("$ref", "definitions", "minimum", ...), written as given.
        /// </summary>
        public IDictionary<string, JToken> ExtensionData { get; } = new Dictionary<string, JToken>();

        #endregion

        #region Methods

        public static JSchema Parse(string json)
        {
            if (json is null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            return Load(JToken.Parse(json));
        }

        /// <summary>
        /// A token that carries a schema (as the generator's definitions do) gives that schema;
        /// any other token is read as a schema. A definition without "$id" is identified by its
        /// place, "#/definitions/name".
        /// </summary>
        public static explicit operator JSchema(JToken token)
        {
            if (token is null)
            {
                return null;
            }
            JSchema schema = token.Annotation<JSchema>() ?? Load(token);
            if (schema.Id is null && token.Parent is JProperty property && property.Parent?.Parent is JProperty { Name: "definitions" })
            {
                schema.Id = new Uri("#/definitions/" + property.Name, UriKind.RelativeOrAbsolute);
            }
            return schema;
        }

        public override string ToString() => ToString(new JSchemaWriterSettings());

        public string ToString(JSchemaWriterSettings settings)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented })
                {
                    new JSchemaWriter(settings ?? new JSchemaWriterSettings(), this).Write(jsonWriter);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// The NJsonSchema form of this schema, built once from its JSON on first validation (a
        /// connection validates every message against one schema): changes made to the schema
        /// after that are not seen by validation.
        /// </summary>
        internal NJsonSchema.JsonSchema GetValidationSchema()
        {
            return _validationSchema ??= SchemaValidator.CreateSchema(ToString());
        }

        private static JSchema LoadOrNull(JToken token) => token is null || token.Type == JTokenType.Null ? null : Load(token);

        private static void LoadList(JToken token, IList<JSchema> list)
        {
            foreach (JToken item in (JArray)token)
            {
                list.Add(Load(item));
            }
        }

        private static void LoadMap(JToken token, IDictionary<string, JSchema> map)
        {
            foreach (JProperty property in ((JObject)token).Properties())
            {
                map[property.Name] = Load(property.Value);
            }
        }

        private static JSchema Load(JToken token)
        {
            // Boolean schemas: true accepts everything, false nothing.
            if (token.Type == JTokenType.Boolean)
            {
                return (bool)token ? new JSchema() : new JSchema { Not = new JSchema() };
            }
            if (token is not JObject jObject)
            {
                throw new JsonException("A JSON schema must be an object or a boolean, not " + token.Type + ". Path '" + token.Path + "'.");
            }

            JSchema schema = new JSchema();
            foreach (JProperty property in jObject.Properties())
            {
                JToken value = property.Value;
                switch (property.Name)
                {
                    case "$id" when value.Type == JTokenType.String:
                        schema.Id = new Uri((string)value, UriKind.RelativeOrAbsolute);
                        break;
                    case "type":
                        schema.Type = JSchemaTypeHelper.Parse(value);
                        break;
                    case "default":
                        schema.Default = value;
                        break;
                    case "enum" when value.Type == JTokenType.Array:
                        foreach (JToken item in value)
                        {
                            schema.Enum.Add(item);
                        }
                        break;
                    case "properties":
                        LoadMap(value, schema.Properties);
                        break;
                    case "required" when value.Type == JTokenType.Array:
                        foreach (JToken item in value)
                        {
                            schema.Required.Add((string)item);
                        }
                        break;
                    case "patternProperties":
                        LoadMap(value, schema.PatternProperties);
                        break;
                    case "propertyNames":
                        schema.PropertyNames = LoadOrNull(value);
                        break;
                    case "additionalProperties" when value.Type == JTokenType.Boolean:
                        schema.AllowAdditionalProperties = (bool)value;
                        break;
                    case "additionalProperties":
                        schema.AdditionalProperties = LoadOrNull(value);
                        break;
                    case "items" when value.Type == JTokenType.Array:
                        LoadList(value, schema.Items);
                        schema.ItemsPositionValidation = true;
                        break;
                    case "items":
                        schema.Items.Add(Load(value));
                        break;
                    case "additionalItems" when value.Type == JTokenType.Boolean:
                        schema.AllowAdditionalItems = (bool)value;
                        break;
                    case "additionalItems":
                        schema.AdditionalItems = LoadOrNull(value);
                        break;
                    case "contains":
                        schema.Contains = LoadOrNull(value);
                        break;
                    case "if":
                        schema.If = LoadOrNull(value);
                        break;
                    case "then":
                        schema.Then = LoadOrNull(value);
                        break;
                    case "else":
                        schema.Else = LoadOrNull(value);
                        break;
                    case "not":
                        schema.Not = LoadOrNull(value);
                        break;
                    case "allOf":
                        LoadList(value, schema.AllOf);
                        break;
                    case "anyOf":
                        LoadList(value, schema.AnyOf);
                        break;
                    case "oneOf":
                        LoadList(value, schema.OneOf);
                        break;
                    default:
                        // The token keeps its parent, so a definition can still tell its name.
                        schema.ExtensionData[property.Name] = value;
                        break;
                }
            }
            return schema;
        }

        #endregion
    }
}
