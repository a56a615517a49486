/*
 * Represents a JSON schema as a JsonValue, with the named definitions kept in a separate read-only
 * map. The definitions can be given directly, pulled from a top-level "definitions" object of a
 * Value, or derived from a JSchema. For a JSchema, Convert moves its "definitions" extension data
 * into the external schemas of the writer settings, serializes and parses the schema, and passes
 * the result to JsonSchemaContainer. The symbol and definitions of that container then feed the
 * main constructor. ToString puts the definitions back under "definitions" unless they are
 * omitted. Equality and the hash code cover both the schema and its definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Schema;
using System.Globalization;
using Internals.Functions;
using System.Collections.ObjectModel;
using TcHmiSrv.Core.Duplication.Extensions;
using TcHmiSrv.Core;
using TcHmiSrv.Core.Tools.Json.Extensions;
using Internals.Collections.Generic.Extensions;
using TcHmiSrv.Core.Tools.Json;
using Internals.Collections.Generic;
using Internals.Standard.Extensions;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// The debugger view adds Definitions to the normal Value view.
    /// </summary>
    [DebuggerTypeProxy(typeof(JsonSchemaValueDebugView))]
    public class JsonSchemaValue : JsonValue, IEquatable<JsonSchemaValue>
    {
        #region Constructors

        /// <summary>
        /// Lets GetDefinitions results flow through a this(...) chain, because a constructor
        /// initializer cannot unpack a tuple.
        /// </summary>
        private JsonSchemaValue((Value schema, IDictionary<string, Definition> definitions) tuple) : this(tuple.schema, tuple.definitions)
        { }

        internal JsonSchemaValue(JSchema schema, bool escapeUris) : this(Convert(schema, escapeUris))
        { }

        public JsonSchemaValue(Value schema, IDictionary<string, Definition> definitions) : base(schema)
        {
            // A null map yields the shared empty instance, so Definitions is never null.
            Definitions = definitions is null 
                ? JsonSchemaConstants.EmptyReadOnlyDefinitions 
                : new ReadOnlyDictionary<string, Definition>(definitions.CopyElements());
        }

        public JsonSchemaValue(Value schema) : this(schema, null)
        { }

        /// <summary>
        /// With extraction on, the "definitions" entry is removed from the schema that was passed
        /// in.
        /// </summary>
        public JsonSchemaValue(Value schema, bool extractDefinitions) : this(extractDefinitions ? GetDefinitions(schema) : (schema, null))
        { }

        public JsonSchemaValue(JSchema schema) : this(Convert(schema, false))
        { }

        /// <summary>
        /// Takes the symbol schema and the definitions that the container split apart.
        /// </summary>
        internal JsonSchemaValue(JsonSchemaContainer container) : this(container.ThrowIfNull().Symbol, container.Definitions.ConvertValues((Value definition) => new Definition(definition)))
        { }
        #endregion Constructors

        #region Properties

        public virtual ReadOnlyDictionary<string, Definition> Definitions { get; }
        #endregion Properties

        #region  Equality

        /// <summary>
        /// Definitions are compared pair by pair in enumeration order. Maps holding the same pairs
        /// but enumerated in a different order compare unequal.
        /// </summary>
        public bool Equals(JsonSchemaValue other)
        {
            return 
                other != (Value)null &&
                base.Equals(other) &&
                Definitions.SequenceEqual(other.Definitions, null);
        }
        #endregion Equality

        /// <summary>
        /// Trims the reference prefix from the start of the string. A null or empty argument
        /// throws.
        /// </summary>
        private static string TrimDefinition(string definition)
        {
            definition.ThrowIfNullOrEmpty(nameof(definition));
            return definition.TrimStart(JsonSchemaConstants.JsonDefinitionReference);
        }

        /// <summary>
        /// Returns the value unchanged with null definitions when it is not a map or struct, or has
        /// no "definitions" entry. Otherwise each entry is wrapped in a Definition with its key as
        /// written, and "definitions" is removed from the value in place. A "definitions" entry
        /// that is not an object throws.
        /// </summary>
        private static (Value schema, IDictionary<string, Definition> definitions) GetDefinitions(Value value)
        {
            value.ThrowIfNull(nameof(value));
            if (value.IsMapOrStruct && value.TryGetValue(JsonSchemaConstants.JsonDefinitions, out var definitions))
            {
                if (!definitions.IsMapOrStruct)
                {
                    throw new ArgumentException($"JSON schema definitions must be an object.", nameof(value));
                }

                var map = new Dictionary<string, Definition>(definitions.Count);
                foreach (KeyValuePair<string, Value> definition in definitions)
                {
                    map.Add(definition.Key, new Definition(definition.Value));
                }

                if (!value.Remove(JsonSchemaConstants.JsonDefinitions))
                {
                    throw new ArgumentException($"The JSON schema contains definitions that cannot be removed from it.", nameof(value));
                }

                return (value, map);
            }
            return (value, null);
        }

        /// <summary>
        /// Version and ReferenceHandling keep their default values. The same settings are used to
        /// serialize the schema and are later read by the container for external schemas.
        /// </summary>
        private static JsonSchemaContainer Convert(JSchema schema, bool escapeUris)
        {
            schema.ThrowIfNull(nameof(schema));

            var settings = new JSchemaWriterSettings
            {
                Version = default,
                ReferenceHandling = default
            };
            var externalSchemas = settings.ExternalSchemas;

            // Each property of the "definitions" extension becomes an external schema. Its URI
            // must be non-empty because the container uses it as the definition key.
            if (schema.ExtensionData is { } extensionData && extensionData.TryGetValue(JsonSchemaConstants.JsonDefinitions, out var definitions) && definitions is not null)
            {
                var type = definitions.Type;
                if (type != Newtonsoft.Json.Linq.JTokenType.Object)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Extension data '{0}' must be a JSON token of type '{1}' instead of '{2}'.", JsonSchemaConstants.JsonDefinitions, Newtonsoft.Json.Linq.JTokenType.Object, type), nameof(schema));
                }

                foreach (var definition in definitions)
                {
                    if (definition is not null)
                    {
                        type = definition.Type;
                        if (type != Newtonsoft.Json.Linq.JTokenType.Property)
                        {
                            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Extension data '{0}' must contain JSON tokens of type '{1}' but the type of the JSON token at '{2}' is '{3}'.", JsonSchemaConstants.JsonDefinitions, Newtonsoft.Json.Linq.JTokenType.Property, definition.Path, type), nameof(schema));
                        }

                        var externalSchema = new ExternalSchema((JSchema)((Newtonsoft.Json.Linq.JProperty)definition).Value);
                        var id = externalSchema.Uri;
                        if (id is null || string.IsNullOrEmpty(id.OriginalString))
                        {
                            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Extension data '{0}' must contain external JSON schemas with a valid URI.", JsonSchemaConstants.JsonDefinitions), nameof(schema));
                        }

                        if (externalSchemas is null)
                        {
                            externalSchemas = new List<ExternalSchema>();
                            settings.ExternalSchemas = externalSchemas;
                        }
                        externalSchemas.Add(externalSchema);
                    }
                }

                // The extension entry is removed from the JSchema passed in, which changes it. The
                // definitions then appear only as external schemas and are not written again as
                // extension data.
                if (!extensionData.Remove(JsonSchemaConstants.JsonDefinitions))
                {
                    throw new InvalidOperationException("Cannot remove definitions from JSON schema.");
                }
            }

            // The serialized schema is parsed back. A result that is not a map or struct throws,
            // because the container can only split objects.
            var value = schema.ToString(settings).FromJson();
            if (value.IsMapOrStruct)
            {
                return JsonSchemaContainer.FromValue(value, escapeUris, settings);
            }
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The JSON schema cannot be converted to a JSON schema value because it must be deserializable to a value of type '{0}' or '{1}' instead of '{2}'.", ValueType.Map, ValueType.Struct, value.Type), nameof(schema));
        }

        /// <summary>
        /// Relies on the conversion from Definition to Value, so that ConvertValues receives a
        /// method that returns Value.
        /// </summary>
        private static Value Convert(Definition definition) => definition;

        /// <summary>
        /// Parses the text from ToString, so the result is a new Value built from it.
        /// </summary>
        public Value ToValue(bool omitDefinitions)
        {
            return ToString(omitDefinitions).FromJson();
        }

        public override bool Equals(object obj) => Equals(obj as JsonSchemaValue);

        /// <summary>
        /// Combines the schema hash with the definitions, in line with Equals, which also takes
        /// both into account.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeHelper<Value>.Default.GenerateRecursive(base.GetHashCode(), Definitions);
        }

        /// <summary>
        /// The base JSON is returned as it is when definitions are omitted or empty. Otherwise it
        /// is parsed into a new value, a "definitions" entry is added, and the result is serialized
        /// again. The stored schema is not changed.
        /// </summary>
        public string ToString(bool omitDefinitions)
        {
            var json = base.ToString();
            if (omitDefinitions)
            {
                return json;
            }

            var definitions = Definitions;
            if (definitions is null || definitions.IsEmptyCollection())
            {
                return json;
            }

            var value = json.FromJson();
            if (!value.IsMapOrStruct)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "JSON value must be of type '{0}' or '{1}' instead of '{2}'.", ValueType.Map, ValueType.Struct, value.Type));
            }
            value.Add(JsonSchemaConstants.JsonDefinitions, new Value(definitions.ConvertValues((Definition definition) => Convert(definition))));
            return value.ToJson();
        }

        /// <summary>
        /// Definitions are included by default.
        /// </summary>
        public override string ToString() => ToString(false);

        private sealed class JsonSchemaValueDebugView : Value.ValueDebugView
        {
            public JsonSchemaValueDebugView(JsonSchemaValue value) : base(value)
            {
                Definitions = value.Definitions;
            }

            public ReadOnlyDictionary<string, Definition> Definitions { get; }
        }
    }
}
