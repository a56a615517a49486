using System;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Internals.Standard.Extensions;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Helper class for working with JSON Schema references.
    /// </summary>
    /// <remarks>
    /// This class is used to create references to definitions within a JSON Schema, ensuring that the definitions are valid and properly escaped.
    /// </remarks>
    internal static class JsonSchemaReferenceHelper
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int NotFound = -1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] s_forbiddenCharacters = new[] { '`', '[', ']' };

        /// <summary>
        /// Builds "#/definitions/" + name, e.g. "Foo Bar" becomes "#/definitions/Foo%20Bar" when
        /// escaping.
        /// </summary>
        public static string CreateReference(string definition, bool escapeUri)
        {
            if (string.IsNullOrWhiteSpace(definition))
            {
                throw new ArgumentException("Definition must not be null, empty, or consists only of white-space characters.", nameof(definition));
            }

            // An already built reference is rejected, so the prefix is never doubled.
            if (definition.StartsWith(JsonSchemaConstants.JsonDefinitionReference, StringComparison.Ordinal))
            {
                throw new ArgumentException($"Definition must not start with the following string: {JsonSchemaConstants.JsonDefinitionReference}", nameof(definition));
            }

            if (definition.IndexOfAny(s_forbiddenCharacters) != NotFound)
            {
                throw new ArgumentException($"Definition must not contain any of the following characters: '{string.Join("' '", s_forbiddenCharacters)}'", nameof(definition));
            }

            return JsonSchemaConstants.JsonDefinitionReference + (escapeUri ? Uri.EscapeDataString(definition) : definition);
        }
    }
}
