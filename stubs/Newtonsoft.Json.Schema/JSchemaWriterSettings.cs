// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// The draft a schema is written for; only Unset is known, so no "$schema" is written.
    /// </summary>
    public enum SchemaVersion
    {
        Unset = 0,
    }

    /// <summary>
    /// Auto writes a "$ref" for a subschema that is an external schema or one of the root's
    /// definitions, and for a subschema met again inside itself.
    /// </summary>
    public enum JSchemaWriterReferenceHandling
    {
        Auto = 0,
    }

    public class JSchemaWriterSettings
    {
        #region Properties

        public SchemaVersion Version { get; set; }

        public JSchemaWriterReferenceHandling ReferenceHandling { get; set; }

        /// <summary>
        /// Schemas kept elsewhere: a subschema that is one of them (or has its URI as "$id") is
        /// written as a "$ref" to its URI.
        /// </summary>
        public IList<ExternalSchema> ExternalSchemas { get; set; }

        #endregion
    }

    public class ExternalSchema
    {
        #region Constructors

        /// <summary>
        /// The schema's "$id" becomes its URI (empty when it has none).
        /// </summary>
        public ExternalSchema(JSchema schema)
        {
            Schema = schema ?? throw new ArgumentNullException(nameof(schema));
            Uri = schema.Id ?? new Uri(string.Empty, UriKind.RelativeOrAbsolute);
        }

        #endregion

        #region Properties

        public Uri Uri { get; }

        public JSchema Schema { get; }

        #endregion
    }
}
