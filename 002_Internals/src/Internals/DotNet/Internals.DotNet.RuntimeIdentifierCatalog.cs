/*
 * Builds a collection of runtime identifiers, keyed by name, from a JSON stream. The stream's root
 * object must have a "runtimes" property that maps each name to an object with an "#import" list.
 * The public constructor extracts that property, the JsonElement constructor passes on its raw
 * text, and the string constructor deserializes it and adds one identifier per entry. Each
 * identifier gets this catalog, so it can look up parents and children by name later. Names are
 * compared ordinally, and a repeated name throws when it is added.
 */
namespace Internals.DotNet
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Text.Json;

    /// <summary>
    /// A runtime identifier catalog.
    /// </summary>
    internal sealed class RuntimeIdentifierCatalog : KeyedCollection<string, RuntimeIdentifier>
    {
        private RuntimeIdentifierCatalog(string json)
            : base(StringComparer.Ordinal)
        {
            // Check
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(json);

            // Deserialize
            var runtimes = JsonSerializer.Deserialize<IDictionary<string, Runtime>>(json);

            // A JSON null under "runtimes" deserializes to null and leaves the catalog empty.
            if (runtimes is not null)
            {
                // Add entries to collection
                foreach (var runtime in runtimes)
                {
                    var value = runtime.Value;

                    // Imports is null when an entry has no "#import" property, and the
                    // RuntimeIdentifier constructor then throws ArgumentNullException.
                    Add(new RuntimeIdentifier(runtime.Key, value.Imports!, this));
                }
            }
        }

        /// <summary>
        /// Turns the element back into text so the string constructor can deserialize it into the
        /// Runtime dictionary.
        /// </summary>
        private RuntimeIdentifierCatalog(JsonElement runtimes)
            : this(runtimes.GetRawText())
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream">Settings file.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public RuntimeIdentifierCatalog(Stream stream)
            : this(RetrieveRuntimes(stream))
        { }

        private static JsonElement RetrieveRuntimes(Stream stream)
        {
            // Check
            ArgumentNullExceptionExtensions.ThrowIfNull(stream);

            var document = JsonDocument.Parse(stream);

            var rootElement = document.RootElement;

            var jsonValueKind = rootElement.ValueKind;

            // An array or scalar root is rejected before the property lookup, which works only on
            // objects.
            if (jsonValueKind is not JsonValueKind.Object)
            {
                throw new FormatException($"The root element of the .NET runtime identifiers must be of type '{JsonValueKind.Object}' instead of '{jsonValueKind}'.");
            }

            // GetProperty throws KeyNotFoundException when the root has no "runtimes" property.
            return rootElement.GetProperty("runtimes");
        }

        /// <inheritdoc/>
        protected override string GetKeyForItem(RuntimeIdentifier item)
        {
            // Check
            ArgumentNullExceptionExtensions.ThrowIfNull(item);

            // The key is the identifier's name, which is what ToString returns.
            return item.ToString();
        }

        private struct Runtime
        {
            /// <summary>
            /// Maps the JSON property "#import", whose name is not a valid C# identifier.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("#import")]
            public IEnumerable<string> Imports
            {
                get;

                set;
            }
        }
    }
}
