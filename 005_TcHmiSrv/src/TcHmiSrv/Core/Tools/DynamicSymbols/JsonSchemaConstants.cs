/*
 * Supplies the keyword strings used when dynamic symbol schemas are read, split into symbol and
 * definitions, and written back, plus one shared empty read-only map of definitions. The constants
 * are plain string literals, and JsonSchemaContainer, JsonSchemaValue and
 * JsonSchemaReferenceHelper compare keys against them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Represents the JSON constants for the JSON schema that is used for dynamic symbols.
    /// </summary>
    /// <remarks>
    /// See <a href="https://datatracker.ietf.org/doc/html/rfc8927"/>, <a href="https://json-schema.org/draft/2020-12/json-schema-core"/> and <a href="https://json-schema.org/understanding-json-schema/index.html"/>.
    /// </remarks>
    internal static class JsonSchemaConstants
    {
        public const string JsonId = "$id";

        public const string JsonReference = "$ref";

        public const string JsonAdditionalItems = "additionalItems";

        public const string JsonAdditionalProperties = "additionalProperties";

        public const string JsonAllOf = "allOf";

        public const string JsonAnyOf = "anyOf";

        public const string JsonArray = "array";

        public const string JsonDefinitions = "definitions";

        /// <summary>
        /// Prefix of a local reference. Definition keys are stored with this prefix trimmed from
        /// the start, so an id written as "#/definitions/Motor" and a key written as "Motor" land
        /// on the same entry.
        /// </summary>
        public const string JsonDefinitionReference = "#/definitions/";

        public const string JsonEnum = "enum";

        public const string JsonInteger = "integer";

        public const string JsonItems = "items";

        public const string JsonLabel = "label";

        public const string JsonNot = "not";

        public const string JsonObject = "object";

        public const string JsonOneOf = "oneOf";

        public const string JsonOptions = "options";

        public const string JsonProperties = "properties";

        public const string JsonType = "type";

        public const string JsonValue = "value";

        public const string JsonWriteValue = "writeValue";

        #region ReadOnly Dictionaries

        /// <summary>
        /// Builds a new dictionary on every read. It is read only once here, to back the shared
        /// read-only instance below.
        /// </summary>
        private static Dictionary<string, Definition> EmptyDefinitions => new Dictionary<string, Definition>();

        /// <summary>
        /// Returned by JsonSchemaValue whenever no definitions are given. The dictionary behind it
        /// is created inline and held nowhere else, so the map stays empty.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, Definition> EmptyReadOnlyDefinitions = new ReadOnlyDictionary<string, Definition>(EmptyDefinitions);
        #endregion ReadOnly Dictionaries
    }
}
