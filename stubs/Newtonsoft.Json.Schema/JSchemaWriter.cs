// A replacement for Newtonsoft.Json.Schema written for this project: writes a JSchema as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    internal sealed class JSchemaWriter
    {
        #region Fields

        private readonly JSchema _root;

        /// <summary>
        /// Schemas written as a "$ref": the external schemas and the root's own definitions.
        /// </summary>
        private readonly List<(Uri Uri, JSchema Schema)> _references = new List<(Uri, JSchema)>();

        private readonly HashSet<JSchema> _open = new HashSet<JSchema>(ReferenceEqualityComparer.Instance);

        #endregion

        #region Constructors

        public JSchemaWriter(JSchemaWriterSettings settings, JSchema root)
        {
            _root = root;
            foreach (ExternalSchema external in settings.ExternalSchemas ?? Enumerable.Empty<ExternalSchema>())
            {
                if (external is not null)
                {
                    _references.Add((external.Uri, external.Schema));
                }
            }
            if (root.ExtensionData.TryGetValue("definitions", out JToken definitions) && definitions is JObject)
            {
                foreach (JProperty property in ((JObject)definitions).Properties())
                {
                    if (property.Value.Annotation<JSchema>() is JSchema schema && schema.Id is not null)
                    {
                        _references.Add((schema.Id, schema));
                    }
                }
            }
        }

        #endregion

        #region Methods

        public void Write(JsonWriter writer) => Write(writer, _root);

        private Uri FindReference(JSchema schema)
        {
            foreach ((Uri uri, JSchema referenced) in _references)
            {
                if (ReferenceEquals(referenced, schema) || (schema.Id is not null && schema.Id == uri))
                {
                    return uri;
                }
            }
            return null;
        }

        private void Write(JsonWriter writer, JSchema schema)
        {
            schema = schema.Reference ?? schema;
            Uri reference = ReferenceEquals(schema, _root) ? null : FindReference(schema);
            if (reference is null && _open.Contains(schema))
            {
                // A schema met again inside its own body is written as a "$ref" to its own "$id",
                // and this stub throws when it has none; Newtonsoft.Json.Schema instead refers to
                // such a schema by its location, as "#" for the root or a JSON pointer path.
                reference = schema.Id ?? throw new JsonException("The JSON schema contains itself but has no $id to refer to.");
            }
            if (reference is not null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("$ref");
                writer.WriteValue(reference.OriginalString);
                writer.WriteEndObject();
                return;
            }

            _open.Add(schema);
            writer.WriteStartObject();
            if (schema.Id is not null)
            {
                writer.WritePropertyName("$id");
                writer.WriteValue(schema.Id.OriginalString);
            }
            if (schema.Type is JSchemaType type)
            {
                writer.WritePropertyName("type");
                JSchemaTypeHelper.Write(writer, type);
            }
            if (schema.Default is not null)
            {
                writer.WritePropertyName("default");
                schema.Default.WriteTo(writer);
            }
            WriteTokens(writer, "enum", schema.Enum);
            WriteMap(writer, "properties", schema.Properties);
            if (schema.Required.Count > 0)
            {
                writer.WritePropertyName("required");
                writer.WriteStartArray();
                foreach (string name in schema.Required)
                {
                    writer.WriteValue(name);
                }
                writer.WriteEndArray();
            }
            WriteMap(writer, "patternProperties", schema.PatternProperties);
            WriteSchema(writer, "propertyNames", schema.PropertyNames);
            WriteAdditional(writer, "additionalProperties", schema.AdditionalProperties, schema.AllowAdditionalProperties);
            if (schema.Items.Count == 1 && !schema.ItemsPositionValidation)
            {
                WriteSchema(writer, "items", schema.Items[0]);
            }
            else
            {
                WriteList(writer, "items", schema.Items);
            }
            WriteAdditional(writer, "additionalItems", schema.AdditionalItems, schema.AllowAdditionalItems);
            WriteSchema(writer, "contains", schema.Contains);
            WriteSchema(writer, "if", schema.If);
            WriteSchema(writer, "then", schema.Then);
            WriteSchema(writer, "else", schema.Else);
            WriteSchema(writer, "not", schema.Not);
            WriteList(writer, "allOf", schema.AllOf);
            WriteList(writer, "anyOf", schema.AnyOf);
            WriteList(writer, "oneOf", schema.OneOf);
            foreach (KeyValuePair<string, JToken> pair in schema.ExtensionData)
            {
                writer.WritePropertyName(pair.Key);
                (pair.Value ?? JValue.CreateNull()).WriteTo(writer);
            }
            writer.WriteEndObject();
            _open.Remove(schema);
        }

        private void WriteSchema(JsonWriter writer, string name, JSchema schema)
        {
            if (schema is not null)
            {
                writer.WritePropertyName(name);
                Write(writer, schema);
            }
        }

        private void WriteAdditional(JsonWriter writer, string name, JSchema schema, bool allow)
        {
            if (schema is not null)
            {
                WriteSchema(writer, name, schema);
            }
            else if (!allow)
            {
                writer.WritePropertyName(name);
                writer.WriteValue(false);
            }
        }

        private void WriteList(JsonWriter writer, string name, IList<JSchema> schemas)
        {
            if (schemas.Count > 0)
            {
                writer.WritePropertyName(name);
                writer.WriteStartArray();
                foreach (JSchema schema in schemas)
                {
                    Write(writer, schema);
                }
                writer.WriteEndArray();
            }
        }

        private void WriteMap(JsonWriter writer, string name, IDictionary<string, JSchema> schemas)
        {
            if (schemas.Count > 0)
            {
                writer.WritePropertyName(name);
                writer.WriteStartObject();
                foreach (KeyValuePair<string, JSchema> pair in schemas)
                {
                    WriteSchema(writer, pair.Key, pair.Value);
                }
                writer.WriteEndObject();
            }
        }

        private static void WriteTokens(JsonWriter writer, string name, IList<JToken> tokens)
        {
            if (tokens.Count > 0)
            {
                writer.WritePropertyName(name);
                new JArray(tokens.Select(token => token ?? JValue.CreateNull())).WriteTo(writer);
            }
        }

        #endregion
    }
}
