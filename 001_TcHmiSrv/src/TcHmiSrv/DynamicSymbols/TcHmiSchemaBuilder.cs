using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace TcHmiSrv.DynamicSymbols
{
    /// <summary>
    /// Provides methods to build a JSON schema.
    /// </summary>
    /// <typeparam name="TType">The type of the information.</typeparam>
    public abstract class TcHmiSchemaBuilder<TType>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string Function = "function";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string WriteValue = "writeValue";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string Definitions = "#/definitions/";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneral = "tchmi:general#/definitions/";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralBoolean = DefinitionsGeneral + nameof(Boolean);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralInteger = DefinitionsGeneral + "Integer";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralString = DefinitionsGeneral + nameof(String);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralNumber = DefinitionsGeneral + "Number";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralArray = DefinitionsGeneral + nameof(Array);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralObject = DefinitionsGeneral + nameof(Object);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralDateTime = DefinitionsGeneral + "DateTime";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string DefinitionsGeneralTimeSpan = DefinitionsGeneral + "TimeSpan";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string FormatBase64 = "base64";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal const string FormatInt64 = "int64";

        /// <summary>
        /// Defines the underlying schema.
        /// </summary>
        protected abstract class Schema
        {
            internal Schema(SchemaType type)
            {
                Type = type;
            }

            internal SchemaType Type { get; }
        }

        /// <summary>
        /// Defines a schema for a custom definition.
        /// </summary>
        protected sealed class DefinitionSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DefinitionSchema"/> class.
            /// </summary>
            /// <param name="name">The name of the definition.</param>
            /// <param name="schema">The schema of the definition.</param>
            public DefinitionSchema(string name, Schema schema = null)
                : base(SchemaType.Definition)
            {
                Name = name;
                Schema = schema;
            }

            /// <summary>
            /// Gets the name of the definition.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Gets a schema of the definition.
            /// </summary>
            public Schema Schema { get; }
        }

        /// <summary>
        /// Defines a schema for the Boolean type.
        /// </summary>
        protected sealed class BooleanSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BooleanSchema"/> class.
            /// </summary>
            public BooleanSchema()
                : base(SchemaType.Boolean)
            {
            }
        }

        /// <summary>
        /// Defines a schema for integer-based types.
        /// </summary>
        protected sealed class IntegerSchema : Schema, INumericTypeSchema<int>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="IntegerSchema"/> class.
            /// </summary>
            /// <param name="multipleOf">Specifies the multiple of which must be a multiple.</param>
            /// <param name="minimum">Specifies the minimum of the instance value.</param>
            /// <param name="maximum">Specifies the maximum of the instance value.</param>
            /// <param name="exclusiveMinimum">Specifies whether the minimum of the instance value is exclussive or not.</param>
            /// <param name="exclusiveMaximum">Specifies whether the maximum of the instance value is exclussive or not.</param>
            public IntegerSchema(SchemaKey<int> multipleOf = default, SchemaKey<int> minimum = default, SchemaKey<int> maximum = default, SchemaKey<bool> exclusiveMinimum = default, SchemaKey<bool> exclusiveMaximum = default)
                : base(SchemaType.Integer)
            {
                MultipleOf = multipleOf;
                Minimum = minimum;
                Maximum = maximum;
                ExclusiveMinimum = exclusiveMinimum;
                ExclusiveMaximum = exclusiveMaximum;
            }

            /// <inheritdoc />
            public SchemaKey<int> MultipleOf { get; }

            /// <inheritdoc />
            public SchemaKey<int> Minimum { get; }

            /// <inheritdoc />
            public SchemaKey<int> Maximum { get; }

            /// <inheritdoc />
            public SchemaKey<bool> ExclusiveMinimum { get; }

            /// <inheritdoc />
            public SchemaKey<bool> ExclusiveMaximum { get; }
        }

        /// <summary>
        /// Defines a schema for any kind of numeric type (real numbers).
        /// </summary>
        protected sealed class NumberSchema : Schema, INumericTypeSchema<double>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="NumberSchema"/> class.
            /// </summary>
            /// <param name="multipleOf">Specifies the multiple of which must be a multiple.</param>
            /// <param name="minimum">Specifies the minimum of the instance value.</param>
            /// <param name="maximum">Specifies the maximum of the instance value.</param>
            /// <param name="exclusiveMinimum">Specifies whether the minimum of the instance value is exclussive or not.</param>
            /// <param name="exclusiveMaximum">Specifies whether the maximum of the instance value is exclussive or not.</param>
            public NumberSchema(SchemaKey<double> multipleOf = default, SchemaKey<double> minimum = default, SchemaKey<double> maximum = default, SchemaKey<bool> exclusiveMinimum = default, SchemaKey<bool> exclusiveMaximum = default)
                : base(SchemaType.Number)
            {
                MultipleOf = multipleOf;
                Minimum = minimum;
                Maximum = maximum;
                ExclusiveMinimum = exclusiveMinimum;
                ExclusiveMaximum = exclusiveMaximum;
            }

            /// <inheritdoc />
            public SchemaKey<double> MultipleOf { get; }

            /// <inheritdoc />
            public SchemaKey<double> Minimum { get; }

            /// <inheritdoc />
            public SchemaKey<double> Maximum { get; }

            /// <inheritdoc />
            public SchemaKey<bool> ExclusiveMinimum { get; }

            /// <inheritdoc />
            public SchemaKey<bool> ExclusiveMaximum { get; }
        }

        /// <summary>
        /// Defines a schema for the String type.
        /// </summary>
        protected sealed class StringSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="StringSchema"/> class.
            /// </summary>
            /// <param name="minLength">Specifies the minimum number of characters allowed.</param>
            /// <param name="maxLength">Specifies the maximum number of characters allowed.</param>
            /// <param name="pattern">Specifies the regular expression pattern which must match.</param>
            /// <param name="format">Specifies a format of the string instance.</param>
            public StringSchema(SchemaKey<uint> minLength = default, SchemaKey<uint> maxLength = default, SchemaKey<string> pattern = default, SchemaKey<JsonSchemaStringFormat> format = default)
                : base(SchemaType.String)
            {
                MinLength = minLength;
                MaxLength = maxLength;
                Pattern = pattern;
                Format = format;
            }

            /// <summary>
            /// Gets a value that specifies the minimum number of characters allowed.
            /// </summary>
            public SchemaKey<uint> MinLength { get; }

            /// <summary>
            /// Gets a value that specifies the maximum number of characters allowed.
            /// </summary>
            public SchemaKey<uint> MaxLength { get; }

            /// <summary>
            /// Gets a value that specifies the regular expression pattern which must match.
            /// </summary>
            public SchemaKey<string> Pattern { get; }

            /// <summary>
            /// Gets a value that specifies a format of the string instance.
            /// </summary>
            public SchemaKey<JsonSchemaStringFormat> Format { get; }
        }

        /// <summary>
        /// Defines a schema for the binary type (System.Byte[]).
        /// </summary>
        protected sealed class BinarySchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BinarySchema"/> class.
            /// </summary>
            public BinarySchema()
                : base(SchemaType.Binary)
            {
            }
        }

        /// <summary>
        /// Defines a schema for the 64-bit integer type (System.Int64).
        /// </summary>
        protected sealed class Integer64Schema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Integer64Schema"/> class.
            /// </summary>
            public Integer64Schema()
                : base(SchemaType.Integer64)
            {
            }
        }

        /// <summary>
        /// Defines a schema for the DateTime type (System.DateTime).
        /// </summary>
        protected sealed class DateTimeSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DateTimeSchema"/> class.
            /// </summary>
            public DateTimeSchema()
                : base(SchemaType.DateTime)
            {
            }
        }

        /// <summary>
        /// Defines a schema for the TimeSpan type (System.TimeSpan).
        /// </summary>
        protected sealed class TimeSpanSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TimeSpanSchema"/> class.
            /// </summary>
            public TimeSpanSchema()
                : base(SchemaType.TimeSpan)
            {
            }
        }

        /// <summary>
        /// Defines a schema for object-based types.
        /// </summary>
        protected sealed class ObjectSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ObjectSchema"/> class.
            /// </summary>
            /// <param name="properties">Specifies the properties contained.</param>
            public ObjectSchema(IDictionary<string, TType> properties = null)
                : base(SchemaType.Object)
            {
                Properties = properties;
            }

            /// <summary>
            /// Gets the properties contained.
            /// </summary>
            public IDictionary<string, TType> Properties { get; }
        }

        /// <summary>
        /// Defines a schema for key/value-based types.
        /// </summary>
        protected sealed class DictionarySchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DictionarySchema"/> class.
            /// </summary>
            /// <param name="additionalProperties">Specifies type of the properties values.</param>
            public DictionarySchema(TType additionalProperties = default)
                : base(SchemaType.Dictionary)
            {
                AdditionalProperties = additionalProperties;
            }

            /// <summary>
            /// Gets the type of the properties values.
            /// </summary>
            public TType AdditionalProperties { get; }
        }

        /// <summary>
        /// Defines a schema for array/list/collection-based types.
        /// </summary>
        protected sealed class ArraySchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ArraySchema"/> class.
            /// </summary>
            /// <param name="items">Specifies the type or definition reference of the items.</param>
            /// <param name="minItems">Specifies the minimum number of items allowed.</param>
            /// <param name="maxItems">Specifies the maximum number of itmes allowed.</param>
            /// <param name="uniqueItems">Specifies whether all items must be unique.</param>
            public ArraySchema(TType items = default, SchemaKey<uint> minItems = default, SchemaKey<uint> maxItems = default, SchemaKey<bool> uniqueItems = default)
                : base(SchemaType.Array)
            {
                Items = items;
                MinItems = minItems;
                MaxItems = maxItems;
                UniqueItems = uniqueItems;
            }

            /// <summary>
            /// Gets a value that specifies the type or definition reference of the items.
            /// </summary>
            public TType Items { get; }

            /// <summary>
            /// Gets a value that specifies the minimum number of items allowed.
            /// </summary>
            public SchemaKey<uint> MinItems { get; }

            /// <summary>
            /// Gets a value that specifies the maximum number of itmes allowed.
            /// </summary>
            public SchemaKey<uint> MaxItems { get; }

            /// <summary>
            /// Gets a value that specifies whether all items must be unique or not.
            /// </summary>
            public SchemaKey<bool> UniqueItems { get; }
        }

        /// <summary>
        /// Defines a schema for enumerations.
        /// </summary>
        protected sealed class EnumSchema : Schema
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="EnumSchema"/> class.
            /// </summary>
            /// <param name="constants">Specifies a string based enumeration. Elements are also used as labels in the dropdown list.</param>
            /// <param name="defaultValue">Specifies the default enumeration constant.</param>
            public EnumSchema(IEnumerable<string> constants, string defaultValue = "")
                : base(SchemaType.Enum)
            {
                Constants = constants;
                DefaultValue = defaultValue;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="EnumSchema"/> class.
            /// </summary>
            /// <param name="constants">Specifies a integer based enumeration. Values are used as values while keys are used as labels in the dropdown list.</param>
            /// <param name="defaultValue">Specifies the default enumeration constant.</param>
            public EnumSchema(IDictionary<string, int> constants, string defaultValue = "")
                : base(SchemaType.Enum)
            {
                Constants = constants;
                DefaultValue = defaultValue;
            }

            /// <summary>
            /// Gets a string or a integer based enumeration.
            /// </summary>
            /// <remarks>
            /// The enumeration will be also used as JSON object/value label/id in the dropdown list.
            /// </remarks>
            public IEnumerable Constants { get; }

            /// <summary>
            /// Gets the name of the default constant value.
            /// </summary>
            public string DefaultValue { get; }
        }

        internal delegate bool DefinitionExistsEventHandler(object sender, DefinitionNameEventArgs e);

        internal delegate void AddDefinitionNameEventHandler(object sender, DefinitionNameEventArgs e);

        internal delegate void AddDefinitionEventHandler(object sender, FullDefinitionEventArgs e);

        internal delegate void NextDefinitionEventHandler(object sender, NextDefinitionEventArgs<TType> e);

        /// <summary>
        /// Defines a numeric type.
        /// </summary>
        /// <typeparam name="TNumeric">The type of the numeric type.</typeparam>
        protected interface INumericTypeSchema<TNumeric>
            where TNumeric : struct, IComparable, IFormattable, IConvertible

        {
            /// <summary>
            /// Gets a value that specifies the multiple of which must be a multiple.
            /// </summary>
            SchemaKey<TNumeric> MultipleOf { get; }

            /// <summary>
            /// Gets a value that specifies the minimum of the instance value.
            /// </summary>
            SchemaKey<TNumeric> Minimum { get; }

            /// <summary>
            /// Gets a value that specifies the maximum of the instance value.
            /// </summary>
            SchemaKey<TNumeric> Maximum { get; }

            /// <summary>
            /// Gets a value that specifies whether the minimum of the instance value is exclussive or not.
            /// </summary>
            SchemaKey<bool> ExclusiveMinimum { get; }

            /// <summary>
            /// Gets a value that specifies whether the maximum of the instance value is exclussive or not.
            /// </summary>
            SchemaKey<bool> ExclusiveMaximum { get; }
        }

        /// <summary>
        /// Builds the schema of a type.
        /// </summary>
        /// <param name="type">The type to build the schema for.</param>
        /// <param name="currentElement">The path of the current element.</param>
        /// <param name="currentDepth">The nesting depth of the current element.</param>
        /// <returns>The schema of the type.</returns>
        protected abstract Schema BuildSchema(TType type, string currentElement, uint currentDepth);

        /// <summary>
        /// Builds the schema through the derived class and resolves it straight away, so each
        /// nested type is turned into JSON as soon as it is reached.
        /// </summary>
        private Value ResolveType(TType type, string currentElement, uint currentDepth)
        {
            return ResolveSchema(BuildSchema(type, currentElement, currentDepth), currentElement, currentDepth);
        }

        /// <summary>
        /// Turns one schema object into its JSON value. Custom definitions are resolved recursively
        /// and registered through the events. Anything else becomes either a reference to a general
        /// definition or an inline schema. The result is never null.
        /// </summary>
        private Value ResolveSchema(Schema schema, string currentElement, uint currentDepth)
        {
            if (schema == null)
            {
                throw new NullReferenceException("Schema reference not set to an instance of an object.");
            }

            Value value = new Value();
            SchemaType type = schema.Type;

            switch (type)
            {
                // Every custom definition is emitted as a local reference. Its body is resolved
                // and added only the first time the name is seen.
                case SchemaType.Definition:
                    if (!(schema is DefinitionSchema definitionSchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(DefinitionSchema).FullName}'.");
                    }

                    string name = definitionSchema.Name;

                    // The name forms part of the reference path, so an empty name would point at
                    // "#/definitions/" itself.
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new ArgumentNullException(nameof(name));
                    }

                    // The name is announced before its body is resolved. A self-referencing
                    // definition then finds itself already present and stops recursing instead of
                    // looping forever.
                    if (!DefinitionExists(name))
                    {
                        if (AddDefinitionNameEvent == null)
                        {
                            throw new NullReferenceException("No event handler registered for the 'AddDefinitionName' event.");
                        }

                        AddDefinitionNameEvent(this, new DefinitionNameEventArgs(name));

                        if (AddDefinitionEvent == null)
                        {
                            throw new NullReferenceException("No event handler registered for the 'AddDefinition' event.");
                        }

                        // A definition created with a null schema reaches the null check at the
                        // top of this method and throws there.
                        AddDefinitionEvent(this, new FullDefinitionEventArgs(name, ResolveSchema(definitionSchema.Schema, currentElement, currentDepth)));
                    }

                    // This is added whether the definition is new or already known. For example,
                    // the name "Motor" gives "#/definitions/Motor".
                    value.Add("$ref", Definitions + name);
                    break;
                case SchemaType.Boolean:
                    value.Add("$ref", DefinitionsGeneralBoolean);
                    break;
                // With no limits set, the result is only the general reference. With limits, the
                // reference and the limits are combined in an allOf. This keeps the limits
                // separate from the shared definition.
                case SchemaType.Integer:
                    Value integerDefinition = new Value();

                    integerDefinition.Add("$ref", DefinitionsGeneralInteger);

                    if (!(schema is IntegerSchema integerSchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(IntegerSchema).FullName}'.");
                    }

                    Value integerData = new Value();

                    if (integerSchema.MultipleOf.Include)
                    {
                        integerData.Add("multipleOf", integerSchema.MultipleOf.Value);
                    }

                    // An exclusive flag is written only when its bound is included. Without a
                    // minimum, exclusiveMinimum is dropped even when it is set.
                    if (integerSchema.Minimum.Include)
                    {
                        integerData.Add("minimum", integerSchema.Minimum.Value);

                        if (integerSchema.ExclusiveMinimum.Include)
                        {
                            integerData.Add("exclusiveMinimum", integerSchema.ExclusiveMinimum.Value);
                        }
                    }

                    // exclusiveMaximum follows the same rule as the minimum: it is never written
                    // without its bound.
                    if (integerSchema.Maximum.Include)
                    {
                        integerData.Add("maximum", integerSchema.Maximum.Value);

                        if (integerSchema.ExclusiveMaximum.Include)
                        {
                            integerData.Add("exclusiveMaximum", integerSchema.ExclusiveMaximum.Value);
                        }
                    }

                    if (integerData.Empty)
                    {
                        value = integerDefinition;
                    }
                    else
                    {
                        Value integerAllOf = new Value
                        {
                            integerDefinition,
                            integerData
                        };

                        value.Add("allOf", integerAllOf);
                    }
                    break;
                // This mirrors the integer case, using double values and the general number
                // definition.
                case SchemaType.Number:
                    Value numberDefinition = new Value();

                    numberDefinition.Add("$ref", DefinitionsGeneralNumber);

                    if (!(schema is NumberSchema numberSchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(NumberSchema).FullName}'.");
                    }

                    Value numberData = new Value();

                    if (numberSchema.MultipleOf.Include)
                    {
                        numberData.Add("multipleOf", numberSchema.MultipleOf.Value);
                    }

                    if (numberSchema.Minimum.Include)
                    {
                        numberData.Add("minimum", numberSchema.Minimum.Value);

                        if (numberSchema.ExclusiveMinimum.Include)
                        {
                            numberData.Add("exclusiveMinimum", numberSchema.ExclusiveMinimum.Value);
                        }
                    }

                    if (numberSchema.Maximum.Include)
                    {
                        numberData.Add("maximum", numberSchema.Maximum.Value);

                        if (numberSchema.ExclusiveMaximum.Include)
                        {
                            numberData.Add("exclusiveMaximum", numberSchema.ExclusiveMaximum.Value);
                        }
                    }

                    if (numberData.Empty)
                    {
                        value = numberDefinition;
                    }
                    else
                    {
                        Value numberAllOf = new Value
                        {
                            numberDefinition,
                            numberData
                        };

                        value.Add("allOf", numberAllOf);
                    }
                    break;
                case SchemaType.String:
                    Value stringDefinition = new Value();

                    stringDefinition.Add("$ref", DefinitionsGeneralString);

                    if (!(schema is StringSchema stringSchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(StringSchema).FullName}'.");
                    }

                    Value stringData = new Value();

                    if (stringSchema.MinLength.Include)
                    {
                        uint minLength = stringSchema.MinLength.Value;

                        // The check runs before conversion because the Value is given an int. For
                        // example, uint 3000000000 is above int.MaxValue (2147483647) and throws
                        // here, not later in Convert.
                        if (minLength > int.MaxValue)
                        {
                            throw new OverflowException("Value was too large for an Int32");
                        }

                        stringData.Add("minLength", Convert.ToInt32(minLength));
                    }

                    if (stringSchema.MaxLength.Include)
                    {
                        uint maxLength = stringSchema.MaxLength.Value;

                        if (maxLength > int.MaxValue)
                        {
                            throw new OverflowException("Value was too large for an Int32");
                        }

                        stringData.Add("maxLength", Convert.ToInt32(maxLength));
                    }

                    if (stringSchema.Pattern.Include)
                    {
                        stringData.Add("pattern", stringSchema.Pattern.Value);
                    }

                    // Only single enumeration constants map to a format name. Any other value,
                    // including combined flags, falls to the default branch and throws.
                    if (stringSchema.Format.Include)
                    {
                        string format;

                        switch (stringSchema.Format.Value)
                        {
                            case JsonSchemaStringFormat.DateTime:
                                format = "date-time";
                                break;
                            case JsonSchemaStringFormat.Email:
                                format = "email";
                                break;
                            case JsonSchemaStringFormat.Hostname:
                                format = "hostname";
                                break;
                            case JsonSchemaStringFormat.IPv4:
                                format = "ipv4";
                                break;
                            case JsonSchemaStringFormat.IPv6:
                                format = "ipv6";
                                break;
                            case JsonSchemaStringFormat.Uri:
                                format = "uri";
                                break;
                            default:
                                throw new ArgumentException($"Combining the constants of enumeration '{typeof(JsonSchemaStringFormat).FullName}' is not allowed.", nameof(schema));
                        }

                        stringData.Add("format", format);
                    }

                    if (stringData.Empty)
                    {
                        value = stringDefinition;
                    }
                    else
                    {
                        Value stringAllOf = new Value
                        {
                            stringDefinition,
                            stringData
                        };

                        value.Add("allOf", stringAllOf);
                    }
                    break;
                // Binary data is carried as a string and marked with a base64 format.
                case SchemaType.Binary:
                    value.Add("$ref", DefinitionsGeneralString);
                    value.Add("format", FormatBase64);
                    break;
                // 64-bit integers are carried as strings with an int64 format rather than as JSON
                // numbers.
                case SchemaType.Integer64:
                    value.Add("$ref", DefinitionsGeneralString);
                    value.Add("format", FormatInt64);
                    break;
                case SchemaType.DateTime:
                    value.Add("$ref", DefinitionsGeneralDateTime);
                    break;
                case SchemaType.TimeSpan:
                    value.Add("$ref", DefinitionsGeneralTimeSpan);
                    break;
                case SchemaType.Object:
                    if (!(schema is ObjectSchema objectSchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(ObjectSchema).FullName}'.");
                    }

                    IDictionary<string, TType> properties = objectSchema.Properties;

                    // An object with no properties, null or empty, falls back to the general
                    // object definition and writes no "type" or "required".
                    if (properties == null || properties.Count == 0)
                    {
                        value.Add("$ref", DefinitionsGeneralObject);
                    }
                    else
                    {
                        // Child paths are dotted from the parent path. At the root the key is used
                        // alone. For example, parent "a" and key "b" give "a.b", and the root with
                        // key "b" gives "b".
                        bool parentEmpty = string.IsNullOrEmpty(currentElement);
                        uint currentDepthChildren = currentDepth + 1;
                        Value objectProperties = new Value();
                        Value objectRequired = new Value();

                        foreach (KeyValuePair<string, TType> keyValuePair in properties)
                        {
                            string key = keyValuePair.Key;
                            string child = parentEmpty
                                ? key
                                : $"{currentElement}.{key}";

                            objectProperties.Add(key, ResolveType(keyValuePair.Value, child, currentDepthChildren));

                            // Every listed property is marked as required. There is no way to mark
                            // one as optional here.
                            objectRequired.Add(key);
                        }

                        value.Add("type", "object");

                        if (!objectProperties.Empty)
                        {
                            value.Add("properties", objectProperties);
                        }

                        if (!objectRequired.Empty)
                        {
                            value.Add("required", objectRequired);
                        }
                    }
                    break;
                case SchemaType.Dictionary:
                    if (!(schema is DictionarySchema dictionarySchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(DictionarySchema).FullName}'.");
                    }

                    // A null value type means any map, so only the general object reference is
                    // written.
                    TType additionalProperties = dictionarySchema.AdditionalProperties;

                    if (additionalProperties == null)
                    {
                        value.Add("$ref", DefinitionsGeneralObject);
                    }
                    else
                    {
                        value.Add("type", "object");
                        // The value type keeps the parent's element path. Only the depth grows,
                        // because map keys are not known here.
                        value.Add("additionalProperties", ResolveType(additionalProperties, currentElement, currentDepth + 1));
                    }
                    break;
                case SchemaType.Array:
                    if (!(schema is ArraySchema arraySchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(ArraySchema).FullName}'.");
                    }

                    TType items = arraySchema.Items;
                    // Without an item type, the general array reference is used. Validation
                    // keywords then cannot sit beside "$ref", so they go into a second allOf part.
                    // With an item type, they are written inline.
                    bool emptySchema = false;
                    Value arrayData = new Value();

                    if (items == null)
                    {
                        emptySchema = true;

                        arrayData.Add("$ref", DefinitionsGeneralArray);
                    }
                    else
                    {
                        arrayData.Add("type", "array");
                        arrayData.Add("items", ResolveType(items, currentElement, currentDepth + 1));
                    }

                    Value arrayValidation = new Value();

                    if (arraySchema.MinItems.Include)
                    {
                        uint minItems = arraySchema.MinItems.Value;

                        if (minItems > int.MaxValue)
                        {
                            throw new OverflowException("Value was too large for an Int32");
                        }

                        if (emptySchema)
                        {
                            arrayValidation.Add("minItems", Convert.ToInt32(minItems));
                        }
                        else
                        {
                            arrayData.Add("minItems", Convert.ToInt32(minItems));
                        }
                    }

                    if (arraySchema.MaxItems.Include)
                    {
                        uint maxItems = arraySchema.MaxItems.Value;

                        if (maxItems > int.MaxValue)
                        {
                            throw new OverflowException("Value was too large for an Int32");
                        }

                        if (emptySchema)
                        {
                            arrayValidation.Add("maxItems", Convert.ToInt32(maxItems));
                        }
                        else
                        {
                            arrayData.Add("maxItems", Convert.ToInt32(maxItems));
                        }
                    }

                    if (arraySchema.UniqueItems.Include)
                    {
                        if (emptySchema)
                        {
                            arrayValidation.Add("uniqueItems", arraySchema.UniqueItems.Value);
                        }
                        else
                        {
                            arrayData.Add("uniqueItems", arraySchema.UniqueItems.Value);
                        }
                    }

                    // An allOf appears only when there is an item-less array with limits. In every
                    // other case arrayData is the whole result.
                    if (arrayValidation.Empty)
                    {
                        value = arrayData;
                    }
                    else
                    {
                        Value arrayAllOf = new Value
                        {
                            arrayData,
                            arrayValidation
                        };

                        value.Add("allOf", arrayAllOf);
                    }
                    break;
                case SchemaType.Enum:
                    if (!(schema is EnumSchema enumSchema))
                    {
                        throw new InvalidCastException($"Unable to cast object of type '{schema.GetType().FullName}' to type '{typeof(EnumSchema).FullName}'.");
                    }

                    IEnumerable constants = enumSchema.Constants;

                    // Constants can only be null through the constructors, so this guards against
                    // a null argument.
                    if (constants == null)
                    {
                        throw new ArgumentNullException($"{nameof(constants)}");
                    }

                    string defaultValue = enumSchema.DefaultValue;

                    // A string sequence is tested first. A dictionary of string to int is not an
                    // IEnumerable<string>, so the two branches cannot overlap.
                    if (constants is IEnumerable<string> stringConstants)
                    {
                        Value valueConstants = new Value();

                        // Empty or null constants are rejected because they would also appear as
                        // empty labels.
                        foreach (string constant in stringConstants)
                        {
                            if (string.IsNullOrEmpty(constant))
                            {
                                throw new ArgumentNullException($"{nameof(constant)}");
                            }

                            valueConstants.Add(constant);
                        }

                        if (valueConstants.Empty)
                        {
                            throw new ArgumentException("An enumeration must contain at least one constant.", nameof(schema));
                        }

                        if (string.IsNullOrEmpty(defaultValue))
                        {
                            defaultValue = (string)valueConstants[0];
                        }
                        else
                        {
                            bool containsDefaultValue = false;

                            // stringConstants is enumerated a second time here. A sequence that
                            // can be read only once would be empty on this pass.
                            foreach (string constant in stringConstants)
                            {
                                if (string.Equals(constant, defaultValue))
                                {
                                    containsDefaultValue = true;
                                    break;
                                }
                            }

                            if (!containsDefaultValue)
                            {
                                throw new ArgumentException("Default value is not included in the constants.", nameof(schema));
                            }
                        }

                        value.Add("enum", valueConstants);
                        value.Add("default", defaultValue);
                        value.Add("type", "string");
                    }
                    else if (constants is IDictionary<string, int> intConstants)
                    {
                        // Integer enums keep the numbers as the enum values and pair each one with
                        // its key as a label under "options".
                        Value valueConstants = new Value();
                        Value options = new Value();

                        foreach (KeyValuePair<string, int> keyValuePair in intConstants)
                        {
                            string key = keyValuePair.Key;

                            if (string.IsNullOrEmpty(key))
                            {
                                throw new ArgumentNullException($"{nameof(keyValuePair.Key)}");
                            }

                            int constant = keyValuePair.Value;

                            valueConstants.Add(constant);

                            Value option = new Value();

                            option.Add("value", constant);
                            option.Add("label", key);

                            options.Add(option);
                        }

                        if (valueConstants.Empty)
                        {
                            throw new ArgumentException("An enumeration must contain at least one constant.", nameof(schema));
                        }

                        value.Add("enum", valueConstants);

                        // The default is expected to be a key name, the label, not the integer
                        // value.
                        if (string.IsNullOrEmpty(defaultValue))
                        {
                            foreach (KeyValuePair<string, int> keyValuePair in intConstants)
                            {
                                defaultValue = keyValuePair.Key;
                                break;
                            }
                        }
                        else
                        {
                            bool containsDefaultValue = false;

                            foreach (KeyValuePair<string, int> keyValuePair in intConstants)
                            {
                                if (string.Equals(defaultValue, keyValuePair.Key))
                                {
                                    containsDefaultValue = true;
                                    break;
                                }
                            }

                            if (!containsDefaultValue)
                            {
                                throw new ArgumentException("Default value is not included in the constants.", nameof(schema));
                            }
                        }

                        value.Add("default", defaultValue);
                        value.Add("options", options);
                        value.Add("type", "integer");
                    }
                    else
                    {
                        // The message names uint while the branch above tests for int values.
                        throw new InvalidCastException($"Unable to cast object of type '{constants.GetType().FullName}' to type '{typeof(IEnumerable<string>).FullName}' or '{typeof(IDictionary<string, uint>).FullName}'.");
                    }
                    break;
                default:
                    // This is reached for any SchemaType value not handled above, such as combined
                    // or undefined values.
                    throw new ArgumentException($"Combining the constants of enumeration '{typeof(SchemaType).FullName}' is not allowed.", nameof(schema));
            }

            return value;
        }

        private event DefinitionExistsEventHandler DefinitionExistsEvent;

        private event AddDefinitionNameEventHandler AddDefinitionNameEvent;

        private event AddDefinitionEventHandler AddDefinitionEvent;

        /// <summary>
        /// Determines whether the name of a custom definition is already defined or not.
        /// </summary>
        /// <param name="name">The name of a custom definition.</param>
        /// <returns>
        /// <c>true</c> if contained, <c>false</c> otherwise.
        /// </returns>
        protected bool DefinitionExists(string name)
        {
            // Registration is required before any definition is resolved. Every Definition schema
            // calls into this.
            if (DefinitionExistsEvent == null)
            {
                throw new NullReferenceException("No event handler registered for the 'DefinitionExists' event.");
            }

            return DefinitionExistsEvent(this, new DefinitionNameEventArgs(name));
        }

        /// <summary>
        /// Builds the top-level schema for one symbol. A read-only, non-function symbol returns its
        /// read schema unchanged. Otherwise the write schema is added under "writeValue" and the
        /// function flag under "function".
        /// </summary>
        internal Value GetSchema(IDefinition<TType> definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Derived builders are told which symbol is being built before any BuildSchema call,
            // so GetInformation can refer to it.
            NextDefinitionEvent?.Invoke(this, new NextDefinitionEventArgs<TType>(definition));

            TType readValue = definition.ReadValue;
            TType writeValue = definition.WriteValue;
            bool isFunction = definition.IsFunction;

            if (readValue == null && writeValue == null)
            {
                throw new ArgumentException($"The definition must contain a read value or write value.");
            }

            bool withReference = false;
            Value value = new Value();

            if (readValue != null)
            {
                // The read schema starts at the root path with depth 0. The write schema uses
                // "writeValue" as its path.
                Value readDefinition = ResolveType(readValue, string.Empty, 0);

                if (writeValue == null && !isFunction)
                {
                    return readDefinition;
                }

                // A read schema holding "$ref" cannot take sibling keys, so it becomes the first
                // element of an allOf list. The write and function parts then follow as separate
                // objects.
                if (readDefinition.ContainsKey("$ref"))
                {
                    withReference = true;
                    value.Add(readDefinition);
                }
                else
                {
                    // Without a reference, the write and function keys are added straight into the
                    // read schema object.
                    value = readDefinition;
                }
            }

            if (writeValue != null)
            {
                if (withReference)
                {
                    Value writeDefinition = new Value
                    {
                        { WriteValue, ResolveType(writeValue, WriteValue, 0) }
                    };

                    value.Add(writeDefinition);
                }
                else
                {
                    // This also covers the write-only case, where value is still the new empty
                    // object.
                    value.Add(WriteValue, ResolveType(writeValue, WriteValue, 0));
                }
            }

            if (withReference)
            {
                if (isFunction)
                {
                    Value functionDefinition = new Value
                    {
                        { Function, isFunction }
                    };

                    value.Add(functionDefinition);
                }

                Value allOf = new Value
                {
                    { "allOf", value }
                };

                return allOf;
            }
            else if (isFunction)
            {
                value.Add(Function, isFunction);
            }

            return value;
        }

        private event NextDefinitionEventHandler NextDefinitionEvent;

        internal void RegisterEventHandlers(DefinitionExistsEventHandler definitionExistsEventHandler, AddDefinitionNameEventHandler addDefinitionNameEventHandler, AddDefinitionEventHandler addDefinitionEventHandler)
        {
            // All three handlers must be present together. Registering only some of them would
            // leave definition resolution failing partway through.
            if (!(definitionExistsEventHandler is null) && !(addDefinitionNameEventHandler is null) && !(addDefinitionEventHandler is null))
            {
                DefinitionExistsEvent += definitionExistsEventHandler;
                AddDefinitionNameEvent += addDefinitionNameEventHandler;
                AddDefinitionEvent += addDefinitionEventHandler;
            }
            else
            {
                throw new NullReferenceException("Delegate reference not set to an instance of an object.");
            }
        }

        internal void RegisterEventHandler(NextDefinitionEventHandler nextDefinitionEventHandler)
        {
            // A null handler is silently ignored, because this event is optional in GetSchema.
            if (!(nextDefinitionEventHandler is null))
            {
                NextDefinitionEvent += nextDefinitionEventHandler;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcHmiSchemaBuilder{TType}" /> class.
        /// </summary>
        protected TcHmiSchemaBuilder()
        {
        }
    }
}
