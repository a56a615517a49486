/*
 * Splits a JSON schema value, changing it in place, into a symbol part and a flat map of
 * definitions whose keys have the "#/definitions/" prefix trimmed. The constructor lifts every
 * "definitions" block out of the schema, or out of each allOf entry or its writeValue. It turns
 * any part carrying "$id" into a definition and leaves a "$ref" to that id in its place. It then
 * serializes each external schema from the writer settings into a further definition. A key that
 * is seen twice is handed to DefinitionMismatchException.ThrowIfNotEqual instead of being added
 * again. JsonSchemaValue reads Symbol and Definitions once construction is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Internals.Standard.Extensions;
using Newtonsoft.Json.Schema;
using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Built only through FromValue. The schema passed in is modified, so callers must not rely on
    /// it keeping its "definitions", "$id" or allOf contents.
    /// </summary>
    internal sealed class JsonSchemaContainer
    {
        /// <summary>
        /// In the branch without allOf, this map starts null so that the first "definitions" block
        /// found can be adopted as the map itself. After construction it is never null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<string, Value> _definitions;
        /// <summary>
        /// Holds either the schema Value itself or a plain dictionary that contains only a "$ref"
        /// entry.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<string, Value> _symbol;

        /// <summary>
        /// The allOf branch and the single-schema branch differ. Only allOf entries are searched in
        /// the first, while the top level and its writeValue are searched in the second.
        /// </summary>
        private JsonSchemaContainer(Value schema, bool escapeUris, JSchemaWriterSettings settings)
        {
            _ = schema ?? throw new ArgumentNullException(nameof(schema));
            if (schema.TryGetValue(JsonSchemaConstants.JsonAllOf, out var allOf))
            {
                _ = allOf ?? throw new ArgumentException($"The JSON schema contains an entry '{JsonSchemaConstants.JsonAllOf}' which is null.", nameof(schema));
                if (allOf.Type != ValueType.Vector)
                {
                    throw new ArgumentException($"The JSON schema contains an entry '{JsonSchemaConstants.JsonAllOf}' which must be of type '{ValueType.Vector}' instead of '{allOf.Type}'.", nameof(schema));
                }

                // Starting with an empty map means every allOf block is merged key by key through
                // AddDefinitions. No block is adopted whole.
                _definitions = EmptyDefinitions;
                foreach (Value value in allOf)
                {
                    // An entry that has a writeValue is processed through that inner value. Its
                    // definitions and "$id" are looked up there and never in the outer entry.
                    var container = value.TryGetValue(JsonSchemaConstants.JsonWriteValue, out var writeValue)
                        ? writeValue
                        : value;
                    AddDefinitions(container, escapeUris, ref _definitions);
                    // Example: the entry {"$id":"#/definitions/Motor","type":"object"} loses "$id"
                    // and is stored under "Motor". The entry itself is then emptied and refilled
                    // as {"$ref":"#/definitions/Motor"}.
                    if (container.TryGetValue(JsonSchemaConstants.JsonId, out var containerId))
                    {
                        if (!container.Remove(JsonSchemaConstants.JsonId))
                        {
                            throw new ArgumentException($"The JSON schema contains an identifier that cannot be removed from it.", nameof(schema));
                        }
                        // The entry is stored through DeepCopy because Clear on the next line
                        // empties the same object in place.
                        AddDefinition((string)containerId, container.DeepCopy(), $"The specified JSON schema contains a definition (first) and is itself a definition (second) with the same key but a different value.");
                        container.Clear();
                        container.Add(JsonSchemaConstants.JsonReference, containerId);
                    }
                }
                // The top-level schema, holding the rewritten allOf entries, becomes the symbol.
                // Top-level "definitions" are not extracted in this branch.
                _symbol = schema;
            }
            else
            {
                // Top-level definitions are read before the definitions of writeValue. Whichever
                // block comes first becomes the map, and the other is merged into it.
                AddDefinitions(schema, escapeUris, ref _definitions);
                if (schema.TryGetValue(JsonSchemaConstants.JsonWriteValue, out var writeValue))
                {
                    AddDefinitions(writeValue, escapeUris, ref _definitions);
                }

                // Neither level had definitions. An empty map is needed before AddDefinition or
                // the external schemas below can add entries.
                if (_definitions is null)
                {
                    _definitions = EmptyDefinitions;
                }
                // A top-level "$id" makes the whole schema a definition, and the symbol shrinks to
                // a "$ref". The key is unescaped when escapeUris is set, but the "$ref" keeps the
                // id as written.
                if (schema.TryGetValue(JsonSchemaConstants.JsonId, out var id))
                {
                    if (!schema.Remove(JsonSchemaConstants.JsonId))
                    {
                        throw new ArgumentException($"The JSON schema contains an identifier that cannot be removed from it.", nameof(schema));
                    }
                    AddDefinition(escapeUris ? Uri.UnescapeDataString((string)id) : (string)id, schema, $"The specified JSON schema contains a definition (first) and is itself a definition (second) with the same key but a different value.");
                    _symbol = new Dictionary<string, Value>
                    {
                        { JsonSchemaConstants.JsonReference, id }
                    };
                }
                else
                {
                    _symbol = schema;
                }
            }

            // Each non-null external schema becomes a definition keyed by its URI. This runs after
            // the schema's own definitions, so a clash with one of them reaches the mismatch
            // check.
            if (settings is not null && settings.ExternalSchemas is IList<ExternalSchema> externalSchemas)
            {
                foreach (var item in externalSchemas)
                {
                    if (item is not null)
                    {
                        var id = item.Uri;
                        // Finds a subschema whose Id equals the current URI. Other external
                        // schemas that contain one are not passed along when this schema is
                        // written.
                        var existingDefinition = new JsonSchemaIdDiscovery(id);
                        var externalSettings = new JSchemaWriterSettings
                        {
                            Version = settings.Version,
                            ReferenceHandling = settings.ReferenceHandling
                        };
                        // The list of the fresh settings is read once and created only when the
                        // first other schema qualifies, so settings with no other schemas keep no
                        // list.
                        var externalExternalSchemas = externalSettings.ExternalSchemas;

                        foreach (var externalSchema in externalSchemas)
                        {
                            // The schema being written is excluded from its own external list, and
                            // so is every schema that nests a subschema with its id.
                            if (externalSchema is not null && externalSchema.Uri != id && existingDefinition.Discover(externalSchema.Schema) is null)
                            {
                                if (externalExternalSchemas is null)
                                {
                                    externalExternalSchemas = new List<ExternalSchema>();
                                    externalSettings.ExternalSchemas = externalExternalSchemas;
                                }
                                externalExternalSchemas.Add(externalSchema);
                            }
                        }

                        var idValue = id;
                        var idToString = idValue.ToString();
                        // The schema is written as a JSON string and cast to a String Value.
                        // AddDefinition then parses that string back into a map through FromJson.
                        AddDefinition(escapeUris ? Uri.UnescapeDataString(idToString) : idToString, (Value)item.Schema.ToString(externalSettings), $"The specified JSON schema contains a definition (first) with the same key as a definition in the specified external JSON schemas (second) but a different value.");
                    }
                }
            }
        }

        #region Internal Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Dictionary<string, Value> EmptyDefinitions => new Dictionary<string, Value>();

        public IDictionary<string, Value> Definitions => _definitions;

        /// <summary>
        /// Returns the schema Value itself when it was kept as the symbol. When a "$ref" dictionary
        /// replaced it, each read wraps that dictionary in a new Value.
        /// </summary>
        public Value Symbol => _symbol as Value ?? new Value(_symbol);
        #endregion Internal Properties

        /// <summary>
        /// Takes results by ref because a null map is replaced by the block itself. In that case
        /// its keys stay as written, and only blocks merged later are unescaped key by key. The
        /// block is then removed from the value, so the symbol no longer carries it.
        /// </summary>
        private static void AddDefinitions(Value value, bool escapeUris, ref IDictionary<string, Value> results)
        {
            if (value.TryGetValue(JsonSchemaConstants.JsonDefinitions, out var definitions))
            {
                _ = definitions ?? throw new ArgumentException("The definitions of the JSON schema are null.", nameof(value));
                if (!definitions.IsMapOrStruct)
                {
                    throw new ArgumentException($"The definitions of the JSON schema must be of type '{ValueType.Map}' or '{ValueType.Struct}' instead of '{definitions.Type}'.", nameof(value));
                }

                if (results is null)
                {
                    results = definitions;
                }
                else
                {
                    foreach (KeyValuePair<string, Value> pair in definitions)
                    {
                        var name = pair.Key;
                        var key = escapeUris ? Uri.UnescapeDataString(name) : name;
                        if (results.TryGetValue(key, out var existing))
                        {
                            // An existing key is not overwritten. The old and the new value go to
                            // ThrowIfNotEqual along with the message.
                            DefinitionMismatchException.ThrowIfNotEqual($"The JSON schema already contains a definition with the same key but another value.", key, existing, pair.Value);
                        }
                        else
                        {
                            results.Add(key, pair.Value);
                        }
                    }
                }

                if (!value.Remove(JsonSchemaConstants.JsonDefinitions))
                {
                    throw new ArgumentException($"The JSON schema contains definitions that cannot be removed from it.", nameof(value));
                }
            }
        }

        /// <summary>
        /// Accepts a map or struct as it is, or a string that holds JSON, which is parsed. Any
        /// other value type throws ArgumentException. An empty id or message throws before the
        /// value is examined.
        /// </summary>
        private void AddDefinition(string id, Value value, string message)
        {
            id.ThrowIfNullOrEmpty(nameof(id));
            value.ThrowIfNull(nameof(value));
            message.ThrowIfNullOrEmpty(nameof(message));

            Value definition;
            if (value.IsMapOrStruct)
            {
                definition = value;
            }
            else
            {
                var type = value.Type;
                if (type != ValueType.String)
                {
                    throw new ArgumentException($"Values that represent a JSON definition must be of type '{ValueType.Map}', '{ValueType.Struct}' or '{ValueType.String}' instead of '{type}'.", nameof(value));
                }
                definition = ((string)value).FromJson();
            }

            // The reference prefix is trimmed from the start of the id, so "#/definitions/Motor"
            // and "Motor" share the key "Motor".
            var key = id.TrimStart(JsonSchemaConstants.JsonDefinitionReference);
            if (_definitions.TryGetValue(key, out var existing))
            {
                DefinitionMismatchException.ThrowIfNotEqual(message, key, existing, definition);
            }
            else
            {
                _definitions.Add(key, definition);
            }
        }

        /// <summary>
        /// The only way to build a container. The schema must not be null, and settings may be
        /// null, in which case external schemas are skipped.
        /// </summary>
        public static JsonSchemaContainer FromValue(Value schema, bool escapeUris, JSchemaWriterSettings settings = null)
        {
            return new JsonSchemaContainer(schema, escapeUris, settings);
        }

        /// <summary>
        /// Matches a subschema whose Id equals the given URI, using Uri equality. The base class
        /// walks the tree and returns the first match.
        /// </summary>
        private sealed class JsonSchemaIdDiscovery : JsonSchemaDiscovery
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Uri _id;

            public JsonSchemaIdDiscovery(Uri id)
            {
                _id = id ?? throw new ArgumentNullException(nameof(id));
            }

            protected override bool Predicate(JSchema schema)
            {
                schema.ThrowIfNull(nameof(schema));
                return schema.Id == _id;
            }
        }
    }
}
