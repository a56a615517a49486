/*
 * Searches a JSchema tree depth first for the first subschema, the root included, that passes the
 * Predicate of a subclass. The order of the search is fixed: the root, then propertyNames,
 * additionalProperties, patternProperties, additionalItems, contains, else, not, properties,
 * items, then, if, anyOf, allOf and oneOf. The first match ends the walk. Null children are
 * skipped. A subclass implements Predicate and callers use the public Discover, which returns null
 * when nothing matches.
 */
using System;
using Newtonsoft.Json.Schema;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    internal abstract class JsonSchemaDiscovery
    {
        /// <summary>
        /// Recursive worker. Each child is searched fully, with its own children, before the next
        /// child is tried. Two subschemas that both match therefore yield the one reached first in
        /// the order above.
        /// </summary>
        private static bool TryDiscover(JSchema schema, Predicate<JSchema> predicate, out JSchema discovered)
        {
            // https://github.com/JamesNK/Newtonsoft.Json.Schema/blob/10478e722ecdf6790ecfa4cd062709b9a6e7de95/Src/Newtonsoft.Json.Schema/JsonSchemaModelBuilder.cs#L197-L372
            _ = schema ?? throw new ArgumentNullException(nameof(schema));
            _ = predicate ?? throw new ArgumentNullException(nameof(predicate));

            // The schema is tested before its children, so a matching root is returned even when
            // deeper subschemas also match.
            if (predicate(schema))
            {
                discovered = schema;
                return true;
            }

            // Single-valued keywords are checked for null before recursing, because a recursive
            // call would throw ArgumentNullException on a null schema.
            var propertyNames = schema.PropertyNames;
            if (propertyNames is not null && TryDiscover(propertyNames, predicate, out discovered))
            {
                return true;
            }

            var additionalProperties = schema.AdditionalProperties;
            if (additionalProperties is not null && TryDiscover(additionalProperties, predicate, out discovered))
            {
                return true;
            }

            var patternProperties = schema.PatternProperties;
            // Collections of subschemas are walked in their own enumeration order. Null entries
            // are skipped and do not end the search.
            foreach (var item in patternProperties)
            {
                var value = item.Value;
                if (value is not null && TryDiscover(value, predicate, out discovered))
                {
                    return true;
                }
            }

            var additionalItems = schema.AdditionalItems;
            if (additionalItems is not null && TryDiscover(additionalItems, predicate, out discovered))
            {
                return true;
            }

            var contains = schema.Contains;
            if (contains is not null && TryDiscover(contains, predicate, out discovered))
            {
                return true;
            }

            var elseSchema = schema.Else;
            if (elseSchema is not null && TryDiscover(elseSchema, predicate, out discovered))
            {
                return true;
            }

            var not = schema.Not;
            if (not is not null && TryDiscover(not, predicate, out discovered))
            {
                return true;
            }

            // Properties are searched only after the conditional else and not, so a match under
            // else is found before one under properties.
            var properties = schema.Properties;
            foreach (var item in properties)
            {
                var value = item.Value;
                if (value is not null && TryDiscover(value, predicate, out discovered))
                {
                    return true;
                }
            }

            // Each items entry is searched in list order.
            var items = schema.Items;
            foreach (var item in items)
            {
                if (item is not null && TryDiscover(item, predicate, out discovered))
                {
                    return true;
                }
            }

            var then = schema.Then;
            if (then is not null && TryDiscover(then, predicate, out discovered))
            {
                return true;
            }

            var @if = schema.If;
            if (@if is not null && TryDiscover(@if, predicate, out discovered))
            {
                return true;
            }

            // The combinators anyOf, allOf and oneOf are searched last, in that order.
            var anyOf = schema.AnyOf;
            foreach (var item in anyOf)
            {
                if (item is not null && TryDiscover(item, predicate, out discovered))
                {
                    return true;
                }
            }

            var allOf = schema.AllOf;
            foreach (var item in allOf)
            {
                if (item is not null && TryDiscover(item, predicate, out discovered))
                {
                    return true;
                }
            }

            var oneOf = schema.OneOf;
            foreach (var item in oneOf)
            {
                if (item is not null && TryDiscover(item, predicate, out discovered))
                {
                    return true;
                }
            }

            // The out value is set to null on failure so that it is assigned on every path.
            discovered = null;
            return false;
        }

        /// <summary>
        /// Turns the try pattern into a nullable result for the public overload.
        /// </summary>
        private static JSchema Discover(JSchema schema, Predicate<JSchema> predicate)
        {
            _ = schema ?? throw new ArgumentNullException(nameof(schema));
            _ = predicate ?? throw new ArgumentNullException(nameof(predicate));

            return TryDiscover(schema, predicate, out var discovered)
                ? discovered
                : null;
        }

        /// <summary>
        /// Binds the subclass Predicate. The schema must not be null, or ArgumentNullException is
        /// thrown.
        /// </summary>
        public JSchema Discover(JSchema schema) => Discover(schema, Predicate);

        /// <summary>
        /// Called once for each visited subschema, always with a non-null argument.
        /// </summary>
        protected abstract bool Predicate(JSchema schema);
    }
}
