using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using TcHmiSrv.Core.Duplication.Extensions;
using Internals.Collections.Generic.Extensions;
using TcHmiSrv.Core.Tools.Management;
using TcHmiSrv.Core.Tools.Queries;
using TcHmiSrv.Core.Tools.Resolving;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Represents an abstract, dynamic symbol.
    /// </summary>
    public abstract class Symbol : IEquatable<Symbol>
    {
        #region Fields

        /// <summary>
        /// Represents an empty <see cref="Dictionary{TKey, TValue}"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<string, Value> s_emptyDictionary = new Dictionary<string, Value>(0);

        /// <summary>
        /// Represents an empty <see cref="ReadOnlyDictionary{TKey, TValue}"/>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly ReadOnlyDictionary<string, Value> s_emptyReadOnlyDictionary = new ReadOnlyDictionary<string, Value>(s_emptyDictionary);

        /// <summary>
        /// Represents an <see cref="IReadOnlyDictionary{TKey, TValue}"/> of known attribute names.
        /// <para>Key: name of the attribute.</para>
        /// <para>Value: valid value <see cref="ValueType"/>s for this attribute.</para>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IReadOnlyDictionary<string, IEnumerable<ValueType>> s_knownAttributes = new Dictionary<string, IEnumerable<ValueType>>
        {
            ["addSymbol"] = new[] { ValueType.Bool },
            ["allowImplicitAccess"] = new[] { ValueType.Bool },
            ["allowMapping"] = new[] { ValueType.Bool },
            ["attributes"] = new[] { ValueType.Map, ValueType.Struct },
            ["comment"] = new[] { ValueType.String },
            ["description"] = new[] { ValueType.String },
            ["displayAsMatrix"] = new[] { ValueType.Int32, ValueType.Int64 },
            ["function"] = new[] { ValueType.Bool },
            ["hidden"] = new[] { ValueType.Bool },
            ["visibility"] = new[] { ValueType.String },
            ["options"] = new[] { ValueType.Vector },
            ["readOnly"] = new[] { ValueType.Bool },
            ["startOffset"] = new[] { ValueType.Int32, ValueType.Int64 },
            ["union"] = new[] { ValueType.Bool },
            ["userGroups"] = new[] { ValueType.Vector }
        };

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access.
        /// <para>May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</para>
        /// <para>May be <see langword="null"/> if this <see cref="Symbol"/> does not support reading.</para>
        /// </summary>
        public JsonSchemaValue ReadValue { get; }

        /// <summary>
        /// Gets the <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing write access.
        /// <para>May be <see langword="null"/> if the current user is not allowed to write this <see cref="Symbol"/>'s value.</para>
        /// <para>May be <see langword="null"/> if this <see cref="Symbol"/> does not support writing.</para>
        /// </summary>
        public JsonSchemaValue WriteValue { get; }

        /// <summary>
        /// Gets the attributes of this <see cref="Symbol"/>.
        /// <para>May be an empty <see cref="ReadOnlyDictionary{TKey, TValue}"/> to represent that no attributes are set.</para>
        /// </summary>
        public ReadOnlyDictionary<string, Value> Attributes { get; }

        /// <summary>
        /// Gets the <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/>.
        /// </summary>
        public JsonSchemaValue Schema { get; }

        /// <summary>
        /// Gets the <see cref="Definition"/>s of this <see cref="Symbol"/>.
        /// </summary>
        public ReadOnlyDictionary<string, Definition> Definitions { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Symbol"/> <see langword="abstract"/> class.
        /// </summary>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        /// <param name="writeValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing write access. May be <see langword="null"/> if the current user is not allowed to write this <see cref="Symbol"/>'s value.</param>
        /// <param name="attributes">The attributes of this <see cref="Symbol"/>. May be <see langword="null"/> to represent that no attributes are set.</param>
        protected Symbol(JsonSchemaValue readValue, JsonSchemaValue writeValue, IDictionary<string, Value> attributes)
        {
            // Attributes are validated before anything else, so an unknown name or a wrong value
            // type throws before any schema is built. Everything after this works on the validated
            // deep copy, never on the caller's dictionary.
            IDictionary<string, Value> validatedAttributes =
            ValidateAttributes(attributes);

            // The schema is built from the raw read and write values and the validated attributes.
            // Equality and hash codes rest on it alone.
            Schema = CreateSchema(readValue, writeValue, validatedAttributes);

            // Definitions come from whichever access schemas exist. With neither, the shared empty
            // set is used, so Definitions is never null.
            if (readValue == null)
            {
                Definitions =
                writeValue == null
                    ? JsonSchemaConstants.EmptyReadOnlyDefinitions
                    : writeValue.Definitions;
            }
            else if (writeValue == null)
            {
                // Only read access exists, so its definitions are reused as they stand.
                Definitions = readValue.Definitions;
            }
            else
            {
                // Both schemas exist. The merge starts from a copy of the read definitions, so
                // neither input's dictionary is changed.
                Dictionary<string, Definition> definitions =
                new Dictionary<string, Definition>(readValue.Definitions);

                foreach (KeyValuePair<string, Definition> first in writeValue.Definitions)
                {
                    string id = first.Key;

                    // A key present in both schemas must map to equal definitions. A clash throws
                    // instead of letting one side silently win.
                    if (definitions.TryGetValue(id, out Definition second))
                    {
                        DefinitionMismatchException.ThrowIfNotEqual(
                        "The specified read value contains a definition (first) with the same key as a definition in the specified write value (second) but a different value.",
                        id,
                        second,
                        first.Value);
                    }
                    else
                    {
                        // Definitions found only in the write schema are appended. Example: read
                        // {A, B} and write {B, C} give {A, B, C}, provided both B entries are
                        // equal.
                        definitions.Add(id, first.Value);
                    }
                }

                Definitions = new ReadOnlyDictionary<string, Definition>(definitions);
            }

            ReadValue = readValue;
            WriteValue = writeValue;
            // A null attribute set becomes the shared empty read-only dictionary, so Attributes is
            // never null.
            Attributes =
            validatedAttributes == null
                ? s_emptyReadOnlyDictionary
                : new ReadOnlyDictionary<string, Value>(validatedAttributes);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Symbol"/> <see langword="abstract"/> class.
        /// </summary>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        /// <param name="writeValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing write access. May be <see langword="null"/> if the current user is not allowed to write this <see cref="Symbol"/>'s value.</param>
        protected Symbol(JsonSchemaValue readValue, JsonSchemaValue writeValue)
        : this(readValue, writeValue, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Symbol"/> <see langword="abstract"/> class.
        /// </summary>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        protected Symbol(JsonSchemaValue readValue)
        : this(readValue, null, null)
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the attributes contained in the specified <see cref="Dictionary{TKey, TValue}"/> <paramref name="attributes"/>, e.g. checks their value data types.
        /// </summary>
        /// <param name="attributes">The <see cref="Dictionary{TKey, TValue}"/> of attributes to validate.</param>
        /// <returns>The validated <see cref="Dictionary{TKey, TValue}"/>. May be <see langword="null"/>.</returns>
        private static IDictionary<string, Value> ValidateAttributes(IDictionary<string, Value> attributes)
        {
            // Null means no attributes. It passes through as null, and CreateSchema and the
            // constructor treat that as "none".
            if (attributes == null)
            {
                return null;
            }

            // The loop works on a deep copy, so later changes to the caller's dictionary or its
            // values cannot get past this check. The copy is also what gets stored.
            Dictionary<string, Value> validated = attributes.DeepCopy();

            foreach (KeyValuePair<string, Value> keyValue in validated)
            {
                string attribute = keyValue.Key;

                // Names are matched exactly against the known set with the dictionary's default
                // comparer. An unknown name throws rather than being ignored.
                if (s_knownAttributes.TryGetValue(attribute, out IEnumerable<ValueType> validTypes))
                {
                    Value value = keyValue.Value;

                    // A known attribute may not carry null, even though its type would otherwise
                    // be unchecked.
                    if (value == null)
                    {
                        throw new ArgumentException(
                        string.Format(CultureInfo.CurrentCulture, "Value of attribute '{0}' cannot be null.", attribute),
                        nameof(attributes));
                    }

                    ValueType actualType = value.Type;

                    // The value's type must be one of the types listed for that name. Example:
                    // "displayAsMatrix" accepts Int32 or Int64, so a String value throws.
                    if (!validTypes.Contains(actualType))
                    {
                        throw new ArgumentException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "Type of value of attribute '{0}' cannot be '{1}'. Valid value types are: {2}",
                            attribute,
                            actualType,
                            string.Join(", ", validTypes)),
                        nameof(attributes));
                    }
                }
                else
                {
                    throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, "Unknown attribute '{0}'. Known attributes are: {1}", attribute, string.Join(", ", s_knownAttributes.Keys)),
                    nameof(attributes));
                }
            }

            return validated;
        }

        /// <summary>
        /// Adds a <see cref="Value"/> for the specified <see cref="string"/> <paramref name="name"/> to the specified <see cref="Value"/> <paramref name="schema"/> considering the value of <paramref name="containsReference"/>.
        /// </summary>
        /// <param name="schema">The <see cref="Value"/> to add the <see cref="Value"/> to.</param>
        /// <param name="containsReference">The <see cref="bool"/> value indicating whether <paramref name="schema"/> contains a reference instead of its JSON schema. If <c>true</c> the specified <see cref="Value"/> <paramref name="value"/> will be added to a newly created <see cref="Value"/> that is then added to <paramref name="schema"/>. If <c>false</c> <paramref name="value"/> will be added to <paramref name="schema"/>.</param>
        /// <param name="name">The name to add <paramref name="value"/> with.</param>
        /// <param name="value">The <see cref="Value"/> to add to <paramref name="schema"/>.</param>
        private static void AddSchemaValue(Value schema, bool containsReference, string name, Value value)
        {
            // A schema that is a reference cannot take sibling keywords. In that case each extra
            // entry goes into its own single-key object, appended to the allOf list.
            if (containsReference)
            {
                // This appends an object such as { "writeValue": ... } as a new element of the
                // list, not as a key.
                schema.Add(new Value { { name, value } });
            }
            else
            {
                // For a plain schema the entry becomes a direct keyword. An existing key of the
                // same name depends on how Value.Add handles duplicates.
                schema.Add(name, value);
            }
        }

        /// <summary>
        /// Creates a new <see cref="JsonSchemaValue"/> for the specified parameters.
        /// </summary>
        /// <param name="readValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing read access. May be <see langword="null"/> if the current user is not allowed to read this <see cref="Symbol"/>'s value.</param>
        /// <param name="writeValue">The <see cref="JsonSchemaValue"/> of this <see cref="Symbol"/> representing write access. May be <see langword="null"/> if the current user is not allowed to write this <see cref="Symbol"/>'s value.</param>
        /// <param name="attributes">The attributes of this <see cref="Symbol"/>. May be <see langword="null"/> to represent that no attributes are set.</param>
        private static JsonSchemaValue CreateSchema(JsonSchemaValue readValue, JsonSchemaValue writeValue, IDictionary<string, Value> attributes)
        {
            bool containsReference = false;

            Value schema;

            // Without read access the combined schema starts as an empty map. The write value and
            // attributes are then added straight onto it.
            if (readValue == null)
            {
                schema = new Value { Type = ValueType.Map };
            }
            else
            {
                // Read access with no write value and no attributes means there is nothing to
                // combine, so the read schema is returned unchanged.
                if ((writeValue == null) && attributes.IsEmptyGenericCollection())
                {
                    return readValue;
                }

                Value value = readValue.ToValue();

                // An empty schema or one using "$ref" is wrapped as the first element of a list.
                // No keywords are added beside it, and the whole list later goes under "allOf".
                if (value.IsEmptyCollection() || value.ContainsKey("$ref"))
                {
                    containsReference = true;

                    // The collection initializer adds the read schema as the first element.
                    // Example result: { "allOf": [ readSchema, { "writeValue": ... }, {
                    // "readOnly": true } ] }.
                    schema = new Value { value };
                }
                else
                {
                    schema = value;
                }
            }

            if (writeValue != null)
            {
                // The write schema is always stored under the "writeValue" keyword, whichever
                // layout is used.
                AddSchemaValue(schema, containsReference, "writeValue", writeValue.ToValue());
            }

            // Attributes are added after "writeValue", in the dictionary's enumeration order.
            if (attributes != null)
            {
                foreach (KeyValuePair<string, Value> keyValue in attributes)
                {
                    AddSchemaValue(schema, containsReference, keyValue.Key, keyValue.Value);
                }
            }

            Value obj;

            // Only the reference layout needs the outer "allOf" object. The plain layout is
            // already a single schema object.
            if (containsReference)
            {
                obj = new Value();
                obj.Add("allOf", schema);
            }
            else
            {
                obj = schema;
            }

            return new JsonSchemaValue(JsonSchemaContainer.FromValue(obj, false));
        }

        /// <summary>
        /// Reads the <see cref="Value"/> for the specified <see cref="Queue{T}"/> of <see cref="string"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">A <see cref="Queue{T}"/> of <see cref="string"/> representing a certain branch of elements.</param>
        /// <returns>The read result as <see cref="Value"/>.</returns>
        protected internal abstract Value Read(Queue<string> elements, Context context);

        /// <summary>
        /// Writes the specified <see cref="Value"/> <paramref name="value"/> for the specified <see cref="Queue{T}"/> of <see cref="string"/> <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">A <see cref="Queue{T}"/> of <see cref="string"/> representing a certain branch of elements.</param>
        /// <param name="value">The <see cref="Value"/> to write.</param>
        /// <returns>The resulting <see cref="Value"/> of the write operation.</returns>
        protected internal abstract Value Write(Queue<string> elements, Value value, Context context);

        /// <summary>
        /// Determines whether the specified <see cref="Symbol"/> <paramref name="other"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Symbol"/> to compare to this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="Symbol"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(Symbol other)
        {
            // Symbols are equal when their combined schemas are equal. Values and attributes that
            // are not part of the schema play no part here.
            return
            other != null && Schema.Equals(other.Schema);
        }

        #region System.Object

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare to this instance.</param>
        /// <returns><c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Symbol);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the schema only, consistent with Equals.
            return Schema.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Schema.ToString();
        }

        #endregion

        #endregion
    }
}
