// A replacement for Newtonsoft.Json.Schema written for this project: validation is handed on to
// NJsonSchema.
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    using NSchema = NJsonSchema.JsonSchema;

    internal static class SchemaValidator
    {
        #region Methods

        /// <summary>
        /// Local references ("#/...") are resolved; a reference into another document (such as a
        /// server namespace) cannot be loaded here, so it is dropped and accepts any value.
        /// </summary>
        public static NSchema CreateSchema(string json)
        {
            JToken token = JToken.Parse(json);
            foreach (JObject schema in (token as JContainer)?.DescendantsAndSelf().OfType<JObject>().ToList() ?? Enumerable.Empty<JObject>())
            {
                if (schema["$ref"] is JValue { Type: JTokenType.String } reference && !((string)reference).StartsWith("#", StringComparison.Ordinal))
                {
                    schema.Remove("$ref");
                }
            }
            return NSchema.FromJsonAsync(token.ToString(Formatting.None), CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Raises the handler once for each error, or throws on the first error when there is none.
        /// </summary>
        public static void Validate(JSchema schema, JToken token, object sender, SchemaValidationEventHandler handler)
        {
            foreach (NJsonSchema.Validation.ValidationError error in schema.GetValidationSchema().Validate(token))
            {
                string message = "JSON does not match the schema (" + error.Kind + ") at '" + error.Path + "'"
                    + (error.HasLineInfo ? ", line " + error.LineNumber + ", position " + error.LinePosition : string.Empty) + ".";
                ValidationError validationError = new ValidationError(message, error.Path);
                if (handler is null)
                {
                    throw new JSchemaValidationException(message, null, validationError);
                }
                handler(sender, new SchemaValidationEventArgs(validationError));
            }
        }

        #endregion
    }
}
