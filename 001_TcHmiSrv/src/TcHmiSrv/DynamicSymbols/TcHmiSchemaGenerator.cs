/*
 * Turns type descriptions into JSON schema values and writes them into a command's ReadValue. By
 * default a built-in builder works from System.Type; a caller may supply its own builder for
 * another type description. Every public entry point creates a fresh TcHmiSchemaGeneratorInternal
 * around a builder, so the registry of named definitions lasts for that one call only. The
 * generator hands the builder callbacks to reserve a definition name, complete it, and ask whether
 * it exists, and guards both sets with one reader-writer lock. After the main schema is built,
 * AddDefinitions merges all completed definitions into the ReadValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace TcHmiSrv.DynamicSymbols
{
    /// <summary>
    /// An instance of this class is able to handle schema generation while processing the ExtSchemaHandler command.
    /// </summary>
    public static class TcHmiSchemaGenerator
    {
        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="readValue">The type of the value that is read, or <see langword="null" /> if the property readValue should be ignored.</param>
        /// <param name="writeValue">The type of the value that is written, or <see langword="null" /> if the property writeValue should be ignored.</param>
        /// <param name="isFunction">Sets whether or not the received response value should be ignored.</param>
        /// <param name="members">Flags that specify which element types are considered when reflecting on the specified System.Type.</param>
        /// <param name="bindingAttr">Flags that control the binding and the way in which the search for members and types is conducted by reflection.</param>
        /// <param name="ignoreElements">A collection where each dot-separated hierarchical element name defines the element that shall be ignored.</param>
        /// <param name="maxDepth">The maximum depth of elements under consideration.</param>
        public static void GetSchema(Command command, Type readValue = null, Type writeValue = null, bool isFunction = false, IncludeMembers members = IncludeMembers.Fields | IncludeMembers.Properties, BindingFlags bindingAttr = BindingFlags.Default, ICollection<string> ignoreElements = null, uint maxDepth = uint.MaxValue)
        {
            // Packs the reflection options into a BuildInfo. With the defaults, public fields and
            // properties are reflected, nothing is ignored, and the depth check can never fire
            // because currentDepth cannot exceed uint.MaxValue.
            GetSchema(command, new BuildInfo(members, bindingAttr, ignoreElements, maxDepth), readValue, writeValue, isFunction);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="info">Information that is used to generate the JSON schema.</param>
        /// <param name="readValue">The type of the value that is read, or <see langword="null" /> if the property readValue should be ignored.</param>
        /// <param name="writeValue">The type of the value that is written, or <see langword="null" /> if the property writeValue should be ignored.</param>
        /// <param name="isFunction">Sets whether or not the received response value should be ignored.</param>
        public static void GetSchema(Command command, BuildInfo info, Type readValue = null, Type writeValue = null, bool isFunction = false)
        {
            // Bundles the build options with the read and write types into one Definition, which
            // the builder later receives as the definition to render.
            GetSchema(command, new Definition(info, readValue, writeValue, isFunction));
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="definition">Definition that is used to get the JSON schema.</param>
        /// <exception cref="System.ArgumentNullException">Command | Definition</exception>
        public static void GetSchema(Command command, Definition definition)
        {
            // Uses the two-parameter generator with the built-in System.Type builder; a new
            // instance per call means definitions collected by earlier calls are never reused.
            TcHmiSchemaGeneratorInternal<Type, BuildInfo> internalInstance = new TcHmiSchemaGeneratorInternal<Type, BuildInfo>(new TcHmiTypeSchemaBuilder());
            internalInstance.GetSchema(command, definition);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="definition">Definition that is used to get the JSON schema.</param>
        /// <param name="builder">The schema builder.</param>
        /// <exception cref="System.ArgumentNullException">Command</exception>
        public static void GetSchema<TType>(Command command, IDefinition<TType> definition, TcHmiSchemaBuilder<TType> builder)
        {
            // The one-parameter generator wires only the three definition callbacks; no
            // per-definition info is tracked for a builder of this kind.
            TcHmiSchemaGeneratorInternal<TType> internalInstance = new TcHmiSchemaGeneratorInternal<TType>(builder);
            internalInstance.GetSchema(command, definition);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="definition">Extended definition that is used to get the JSON schema.</param>
        /// <param name="builder">The schema builder.</param>
        /// <exception cref="System.ArgumentNullException">Command</exception>
        public static void GetSchema<TType, TInfo>(Command command, IExtendedDefinition<TType, TInfo> definition, TcHmiSchemaBuilder<TType, TInfo> builder)
        {
            // The two-parameter generator also records each extended definition's Info, so the
            // builder can read it back while that definition is being built.
            TcHmiSchemaGeneratorInternal<TType, TInfo> internalInstance = new TcHmiSchemaGeneratorInternal<TType, TInfo>(builder);
            internalInstance.GetSchema(command, definition);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="definitions">Enumeration of definitions that is used to get the JSON schema.</param>
        /// <exception cref="System.ArgumentNullException">Command | Types</exception>
        public static void GetDefinitions(Command command, IEnumerable<Definition> definitions)
        {
            // Builds every given definition for its side effect of registering named definitions;
            // only those collected definitions are written to the command.
            TcHmiSchemaGeneratorInternal<Type, BuildInfo> internalInstance = new TcHmiSchemaGeneratorInternal<Type, BuildInfo>(new TcHmiTypeSchemaBuilder());
            internalInstance.GetDefinitions(command, definitions);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="definitions">Enumeration of definitions that is used to get the JSON schema.</param>
        /// <param name="builder">The schema builder.</param>
        /// <exception cref="System.ArgumentNullException">Command | Types</exception>
        public static void GetDefinitions<TType>(Command command, IEnumerable<IDefinition<TType>> definitions, TcHmiSchemaBuilder<TType> builder)
        {
            // Same as the System.Type variant, but with a caller-supplied builder and no info
            // tracking.
            TcHmiSchemaGeneratorInternal<TType> internalInstance = new TcHmiSchemaGeneratorInternal<TType>(builder);
            internalInstance.GetDefinitions(command, definitions);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="definitions">Enumeration of extended definitions that is used to get the JSON schema.</param>
        /// <param name="builder">The schema builder.</param>
        /// <exception cref="System.ArgumentNullException">Command | Types</exception>
        public static void GetDefinitions<TType, TInfo>(Command command, IEnumerable<IExtendedDefinition<TType, TInfo>> definitions, TcHmiSchemaBuilder<TType, TInfo> builder)
        {
            // Same as above, but each extended definition's Info is tracked while it is built.
            TcHmiSchemaGeneratorInternal<TType, TInfo> internalInstance = new TcHmiSchemaGeneratorInternal<TType, TInfo>(builder);
            internalInstance.GetDefinitions(command, definitions);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="symbols">Enumeration of symbols that is used to get the JSON schema.</param>
        /// <exception cref="System.ArgumentNullException">Command | Symbols</exception>
        public static void ListSymbols(Command command, IEnumerable<Symbol> symbols)
        {
            // Produces one object schema whose properties are the symbols' names, each mapped to
            // that symbol's schema.
            TcHmiSchemaGeneratorInternal<Type, BuildInfo> internalInstance = new TcHmiSchemaGeneratorInternal<Type, BuildInfo>(new TcHmiTypeSchemaBuilder());
            internalInstance.ListSymbols(command, symbols);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="symbols">Enumeration of symbols that is used to get the JSON schema.</param>
        /// <param name="builder">The schema builder.</param>
        /// <exception cref="System.ArgumentNullException">Command | Symbols</exception>
        public static void ListSymbols<TType>(Command command, IEnumerable<ISymbol<TType>> symbols, TcHmiSchemaBuilder<TType> builder)
        {
            // Same symbol listing with a caller-supplied builder for plain symbols.
            TcHmiSchemaGeneratorInternal<TType> internalInstance = new TcHmiSchemaGeneratorInternal<TType>(builder);
            internalInstance.ListSymbols(command, symbols);
        }

        /// <summary>
        /// Initiates the schema generation while processing the ExtSchemaHandler command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="symbols">Enumeration of extended symbols that is used to get the JSON schema.</param>
        /// <param name="builder">The schema builder.</param>
        /// <exception cref="System.ArgumentNullException">Command | Symbols</exception>
        public static void ListSymbols<TType, TInfo>(Command command, IEnumerable<IExtendedSymbol<TType, TInfo>> symbols, TcHmiSchemaBuilder<TType, TInfo> builder)
        {
            // Same symbol listing with a builder that also reads each extended symbol's Info.
            TcHmiSchemaGeneratorInternal<TType, TInfo> internalInstance = new TcHmiSchemaGeneratorInternal<TType, TInfo>(builder);
            internalInstance.ListSymbols(command, symbols);
        }

#region Nested type: TcHmiSchemaGeneratorInternal

        /// <summary>
        /// Holds the definition registry for one generation run and exposes it to the builder
        /// through event callbacks.
        /// </summary>
        private class TcHmiSchemaGeneratorInternal<TType>
        {
            /// <summary>
            /// Protected so the derived generator can register its extra info callbacks on the same
            /// builder.
            /// </summary>
            protected readonly TcHmiSchemaBuilder<TType> SchemaBuilder;
            /// <summary>
            /// Names reserved through AddDefinitionName whose definitions are not complete yet.
            /// </summary>
            private readonly List<string> _schemaDefinitionNames = new List<string>();
            /// <summary>
            /// Completed definitions by name; AddDefinitions writes exactly these into the output.
            /// </summary>
            private readonly Dictionary<string, Value> _schemaDefinitions = new Dictionary<string, Value>();
            /// <summary>
            /// One lock covers both collections, so a name never appears to be missing while it
            /// moves from reserved to completed.
            /// </summary>
            private readonly ReaderWriterLockSlim _schemaDefinitionsLock = new ReaderWriterLockSlim();

            public TcHmiSchemaGeneratorInternal(TcHmiSchemaBuilder<TType> builder)
            {
                // A null builder throws here, before any callback is registered.
                SchemaBuilder = builder ?? throw new ArgumentNullException(nameof(builder));
                // Registration order is DefinitionExists, AddDefinitionName, AddDefinition.
                SchemaBuilder.RegisterEventHandlers(DefinitionExists, AddDefinitionName, AddDefinition);
            }

            /// <summary>
            /// Shared argument check for all three callbacks; an empty name is reported as
            /// ArgumentNullException, just like a null one.
            /// </summary>
            private string CheckEventArgs(DefinitionNameEventArgs e)
            {
                if (e == null) {
                    throw new ArgumentNullException(nameof(e));
                }
                string name = e.Name;
                if (String.IsNullOrEmpty(name)) {
                    throw new ArgumentNullException(nameof(e.Name));
                }
                return name;
            }

            private bool DefinitionExists(object sender, DefinitionNameEventArgs e)
            {
                string name = CheckEventArgs(e);
                _schemaDefinitionsLock.EnterReadLock();
                try {
                    // A reserved but unfinished name also counts as existing, so a second request
                    // for a name still under construction is treated as already present.
                    return _schemaDefinitionNames.Contains(name) || _schemaDefinitions.ContainsKey(name);
                }
                finally {
                    _schemaDefinitionsLock.ExitReadLock();
                }
            }

            private void AddDefinitionName(object sender, DefinitionNameEventArgs e)
            {
                string name = CheckEventArgs(e);
                _schemaDefinitionsLock.EnterWriteLock();
                try {
                    // Rejects a name already reserved or completed; for example, reserving
                    // "PositiveInt" twice in one run throws.
                    if (_schemaDefinitionNames.Contains(name) || _schemaDefinitions.ContainsKey(name)) {
                        throw new InvalidOperationException($"A definition with the name '{name}' is being created or already exists.");
                    }
                    _schemaDefinitionNames.Add(name);
                }
                finally {
                    _schemaDefinitionsLock.ExitWriteLock();
                }
            }

            private void AddDefinition(object sender, FullDefinitionEventArgs e)
            {
                string name = CheckEventArgs(e);
                Value definition = e.Definition;
                if (definition is null) {
                    throw new ArgumentNullException(nameof(e.Definition));
                }
                _schemaDefinitionsLock.EnterWriteLock();
                try {
                    // Only a completed duplicate is rejected, so a definition may be completed
                    // whether or not its name was reserved first.
                    if (_schemaDefinitions.ContainsKey(name)) {
                        throw new InvalidOperationException($"A definition with the name '{name}' already exists.");
                    }
                    // Moves the name from reserved to completed; if it was never reserved, the
                    // Remove simply finds nothing.
                    _schemaDefinitionNames.Remove(name);
                    _schemaDefinitions.Add(name, definition);
                }
                finally {
                    _schemaDefinitionsLock.ExitWriteLock();
                }
            }

            /// <summary>
            /// Appends all completed definitions to the command's ReadValue, choosing how to attach
            /// them from the shape that ReadValue already has.
            /// </summary>
            private void AddDefinitions(Command command)
            {
                _schemaDefinitionsLock.EnterReadLock();
                try {
                    // With no completed definitions, the ReadValue is left untouched.
                    if (_schemaDefinitions.Count > 0) {
                        Value definitions = new Value();
                        // Collects the definitions into a fresh object keyed by definition name.
                        foreach (var schemaDefinition in _schemaDefinitions) {
                            definitions.Add(schemaDefinition.Key, schemaDefinition.Value);
                        }
                        bool added = false;
                        Value readValue = command.ReadValue;
                        if (readValue.IsSet) {
                            switch (readValue.Type) {
                                case ValueType.Object:
                                case ValueType.Array:
                                    {
                                        Value defs = new Value { { "definitions", definitions } };
                                        // A top-level "$ref" is wrapped so the definitions travel
                                        // beside it: {"$ref":"#/definitions/Foo"} becomes
                                        // {"allOf":[{"$ref":"#/definitions/Foo"},{"definitions":{...}}]}.
                                        if (readValue.ContainsKey("$ref")) {
                                            Value allOf = new Value { readValue, defs };
                                            readValue = new Value { { "allOf", allOf } };
                                            // The wrapped value replaces the ReadValue, because
                                            // readValue now points at the new wrapper.
                                            command.ReadValue = readValue;
                                            added = true;
                                        }
                                        else if (readValue.ContainsKey("allOf")) {
                                            // An existing "allOf" list just gets the definitions
                                            // object appended as one more entry.
                                            readValue["allOf"].Add(defs);
                                            added = true;
                                        }
                                    }
                                    break;
                                default:
                                    // A set ReadValue of any other type, such as a string or
                                    // number, cannot carry definitions and aborts generation.
                                    throw new ApplicationException(
                                        $"A value that contains a schema must be of type '{ValueType.Object}' or '{ValueType.Array}'.");
                            }
                        }
                        // Covers an unset ReadValue and an object or array that has neither "$ref"
                        // nor "allOf"; "definitions" is added as a direct key.
                        if (!added) {
                            readValue.Add("definitions", definitions);
                        }
                    }
                }
                finally {
                    _schemaDefinitionsLock.ExitReadLock();
                }
            }

            public void GetSchema(Command command, IDefinition<TType> definition)
            {
                if (command is null) {
                    throw new ArgumentNullException(nameof(command));
                }
                if (definition == null) {
                    throw new ArgumentNullException(nameof(definition));
                }
                // The ReadValue must be set before AddDefinitions runs, because AddDefinitions
                // decides how to attach definitions from the ReadValue's "$ref" or "allOf" keys.
                command.ReadValue = SchemaBuilder.GetSchema(definition);
                AddDefinitions(command);
            }

            public void GetDefinitions(Command command, IEnumerable<IDefinition<TType>> definitions)
            {
                if (command is null) {
                    throw new ArgumentNullException(nameof(command));
                }
                if (definitions == null) {
                    throw new ArgumentNullException(nameof(definitions));
                }
                foreach (IDefinition<TType> definition in definitions) {
                    // The returned schema is discarded; only the definitions it registered reach
                    // the output.
                    SchemaBuilder.GetSchema(definition);
                }
                AddDefinitions(command);
            }

            public void ListSymbols(Command command, IEnumerable<ISymbol<TType>> symbols)
            {
                if (command is null) {
                    throw new ArgumentNullException(nameof(command));
                }
                if (symbols == null) {
                    throw new ArgumentNullException(nameof(symbols));
                }
                Value properties = new Value();
                foreach (ISymbol<TType> symbol in symbols) {
                    // An empty name throws before the symbol's schema is built, leaving the
                    // ReadValue unchanged for that symbol.
                    if (string.IsNullOrEmpty(symbol.Name)) {
                        throw new ArgumentNullException(nameof(symbol.Name));
                    }
                    Value value = SchemaBuilder.GetSchema(symbol);
                    // For example, symbols "Speed" and "Mode" yield properties {"Speed": <schema>,
                    // "Mode": <schema>} in enumeration order.
                    properties.Add(symbol.Name, value);
                }
                Value readValue = command.ReadValue;
                // The ReadValue itself becomes an object schema of the form
                // {"type":"object","properties":{...}}, followed by any definitions.
                readValue.Add("type", "object");
                readValue.Add("properties", properties);
                AddDefinitions(command);
            }
        }

        /// <summary>
        /// Adds tracking of the current definition's Info, which the builder reads back while it
        /// builds that definition.
        /// </summary>
        private class TcHmiSchemaGeneratorInternal<TType, TInfo> : TcHmiSchemaGeneratorInternal<TType>
        {
            /// <summary>
            /// Info of the most recent extended definition; it stays at its last value when a
            /// definition that is not extended arrives.
            /// </summary>
            private TInfo _info;
            private readonly ReaderWriterLockSlim _infoLock = new ReaderWriterLockSlim();

            public TcHmiSchemaGeneratorInternal(TcHmiSchemaBuilder<TType, TInfo> builder)
                : base(builder)
            {
                // The constructor parameter already has this type and the base constructor rejects
                // null, so this registration happens for every instance.
                if (SchemaBuilder is TcHmiSchemaBuilder<TType, TInfo> b) {
                    b.RegisterEventHandlers(NextDefinition, GetInformation);
                }
            }

            private void NextDefinition(object sender, NextDefinitionEventArgs<TType> e)
            {
                if (e == null) {
                    throw new ArgumentNullException(nameof(e));
                }
                // Only extended definitions change the stored Info; plain definitions leave the
                // previous Info in place.
                if (e.Definition is IExtendedDefinition<TType, TInfo> extendedDefinition) {
                    _infoLock.EnterWriteLock();
                    try {
                        _info = extendedDefinition.Info;
                    }
                    finally {
                        _infoLock.ExitWriteLock();
                    }
                }
            }

            /// <summary>
            /// Returns the stored Info, or default(TInfo) if no extended definition has been seen
            /// yet.
            /// </summary>
            private TInfo GetInformation(object sender, EventArgs e)
            {
                _infoLock.EnterReadLock();
                try {
                    return _info;
                }
                finally {
                    _infoLock.ExitReadLock();
                }
            }
        }

#endregion

#region Nested type: TcHmiTypeSchemaBuilder

        /// <summary>
        /// Default builder that maps System.Type to schemas, giving shared types named definitions
        /// that are reused by name.
        /// </summary>
        private class TcHmiTypeSchemaBuilder : TcHmiSchemaBuilder<Type, BuildInfo>
        {
            /// <summary>
            /// Property names of the DateTimeOffset object definition.
            /// </summary>
            private const string DateTime = "DateTime";
            private const string Offset = "Offset";
            private const string DefinitionsDateTimeOffset = "DateTimeOffset";
            private const string DefinitionsPositiveInt = "PositiveInt";
            /// <summary>
            /// Prefix repeated once per array rank; for example, rank 2 of int gives
            /// "Array+Array+Integer".
            /// </summary>
            private const string DefinitionsArray = "Array+";
            private const string DefinitionsArrayInteger = "Integer";
            private const string DefinitionsArrayString = "String";
            private const string DefinitionsArrayNumber = "Number";
            /// <summary>
            /// Arrays of unsigned types reuse the "PositiveInt" name, so the array name becomes
            /// "Array+PositiveInt".
            /// </summary>
            private const string DefinitionsArrayPositiveInt = DefinitionsPositiveInt;
            private const string DefinitionsArrayBinary = "Binary";

            /// <summary>
            /// Checks run in a fixed order, so exact types win over general ones: byte[] before
            /// IsArray, string before IEnumerable, and IDictionary before IEnumerable.
            /// </summary>
            protected override Schema BuildSchema(Type type, string currentElement, uint currentDepth)
            {
                BuildInfo info = GetInformation();
                // Depth is checked first; with MaxDepth 2, a member at depth 3 throws.
                if (info.MaxDepth < currentDepth) {
                    throw new ApplicationException(
                        $"Maximum schema depth has been reached.",
                        new ArgumentException("Schema generation failed.", currentElement));
                }
                if (type == null) {
                    throw new NullReferenceException(
                        $"Type reference not set to an instance of an object.",
                        new ArgumentException("Schema generation failed.", currentElement));
                }
                if (type == typeof(bool)) {
                    return new BooleanSchema();
                }
                // char and every unsigned type share one named "PositiveInt" definition.
                if (type == typeof(byte) || type == typeof(char) || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(UIntPtr)) {
                    return AddDefinitionPositiveInt();
                }
                if (type == typeof(sbyte) || type == typeof(int) || type == typeof(short) || type == typeof(IntPtr)) {
                    return new IntegerSchema();
                }
                if (type == typeof(string) || type == typeof(Guid)) {
                    return new StringSchema();
                }
                // byte[] is matched here, before the IsArray check below, so byte arrays become
                // binary rather than "Array+PositiveInt".
                if (type == typeof(byte[]) || type == typeof(decimal)) {
                    return new BinarySchema();
                }
                if (type == typeof(double) || type == typeof(float)) {
                    return new NumberSchema();
                }
                // long is kept apart from the smaller signed types and gets its own 64-bit integer
                // schema.
                if (type == typeof(long)) {
                    return new Integer64Schema();
                }
                // A plain object yields an object schema with no declared fields.
                if (type == typeof(object)) {
                    return new ObjectSchema(null);
                }
                if (type == typeof(System.DateTime)) {
                    return new DateTimeSchema();
                }
                if (type == typeof(DateTimeOffset)) {
                    return AddDefinitionDateTimeOffset();
                }
                if (type == typeof(TimeSpan)) {
                    return new TimeSpanSchema();
                }
                // Only the non-generic System.Array base type reaches this case; concrete arrays
                // are handled by IsArray below.
                if (type == typeof(Array)) {
                    return new ArraySchema(null);
                }
                if (type.IsArray) {
                    // Passes the element type and rank, so int[,] gets the definition
                    // "Array+Array+Integer".
                    return AddDefinitionArray(type.GetElementType(), currentElement, type.GetArrayRank());
                }
                if (type.IsEnum) {
                    return AddDefinitionEnum(type);
                }
                if (typeof(IDictionary).IsAssignableFrom(type)) {
                    if (type.IsGenericType) {
                        Type[] generic = type.GetGenericArguments();
                        // Keys must be string, decimal, or a primitive type; for example,
                        // Dictionary<Guid, int> throws InvalidCastException.
                        if (generic[0] != typeof(string) && generic[0] != typeof(decimal) && !generic[0].IsPrimitive) {
                            throw new InvalidCastException(
                                $"A value of type '{type.GetGenericArguments()[0].FullName}' cannot be a key.",
                                new ArgumentException("Schema generation failed.", currentElement));
                        }
                        // Only the value type is passed on; the key type affects nothing beyond
                        // the check above.
                        return new DictionarySchema(type.GetGenericArguments()[1]);
                    }
                    // A non-generic dictionary has no known value type.
                    return new DictionarySchema(null);
                }
                if (typeof(IEnumerable).IsAssignableFrom(type)) {
                    if (type.IsGenericType) {
                        // Generic enumerables such as List<Foo> use their first type argument as
                        // the element type.
                        return AddDefinitionArray(type.GetGenericArguments()[0], currentElement);
                    }
                    // GetElementType returns null for an enumerable that is neither generic nor an
                    // array, in which case AddDefinitionArray throws.
                    return AddDefinitionArray(type.GetElementType(), currentElement);
                }
                // Any other type is described by its fields and properties as a named object
                // definition.
                return AddDefinitionObject(type, currentElement, info);
            }

            /// <summary>
            /// Builds a named object definition from the type's members, using the BuildInfo
            /// filters, or reuses the name if it already exists.
            /// </summary>
            private Schema AddDefinitionObject(Type type, string currentElement, BuildInfo info)
            {
                if (type == null) {
                    throw new NullReferenceException(
                        $"Type reference not set to an instance of an object.",
                        new ArgumentException("Schema generation failed.", currentElement));
                }
                // Generic types get readable names; for example, Foo<int> is named
                // "Namespace.Foo<System.Int32>".
                string definition = GetGenericTypeName(type, type.FullName);
                if (DefinitionExists(definition)) {
                    return new DefinitionSchema(definition);
                }
                List<MemberInfo> members = new List<MemberInfo>();
                BindingFlags bindingAttr = info.BindingAttr;
                IncludeMembers includeMembers = info.Members;
                // Default binding flags mean the parameterless reflection calls, which return only
                // public members.
                if (bindingAttr == BindingFlags.Default) {
                    if (includeMembers.HasFlag(IncludeMembers.Fields)) {
                        members.AddRange(type.GetFields());
                    }
                    if (includeMembers.HasFlag(IncludeMembers.Properties)) {
                        members.AddRange(type.GetProperties());
                    }
                }
                else {
                    if (includeMembers.HasFlag(IncludeMembers.Fields)) {
                        members.AddRange(type.GetFields(bindingAttr));
                    }
                    if (includeMembers.HasFlag(IncludeMembers.Properties)) {
                        members.AddRange(type.GetProperties(bindingAttr));
                    }
                }
                ICollection<string> ignoreElements = info.IgnoreElements;
                Dictionary<string, Type> fields = new Dictionary<string, Type>();
                foreach (MemberInfo member in members) {
                    string memberName = member.Name;
                    // Member paths are dot-joined; for example, member "Speed" under "Motor" is
                    // "Motor.Speed", and that is the form IgnoreElements must use.
                    var element = String.IsNullOrEmpty(currentElement) ? memberName : $"{currentElement}.{memberName}";
                    if (ignoreElements != null && ignoreElements.Contains(element)) {
                        continue;
                    }
                    if (member is FieldInfo field) {
                        // Delegate-typed fields are described as plain objects instead of being
                        // reflected.
                        fields.Add(memberName, typeof(Delegate).IsAssignableFrom(field.FieldType) ? typeof(object) : field.FieldType);
                    }
                    else if (member is PropertyInfo property) {
                        // A field and a property with the same name make Dictionary.Add throw
                        // ArgumentException.
                        fields.Add(memberName, property.PropertyType);
                    }
                    else {
                        throw new InvalidCastException(
                            $"Unable to cast object of type '{member.GetType().FullName}' to type '{typeof(FieldInfo).FullName}' or '{typeof(PropertyInfo).FullName}'.",
                            new ArgumentException("Schema generation failed.", currentElement));
                    }
                }
                // Member types are collected here, not expanded; the ObjectSchema holds them as
                // Types.
                return new DefinitionSchema(definition, new ObjectSchema(fields));
            }

            /// <summary>
            /// Builds or reuses a named array definition whose name encodes the rank and the
            /// element type.
            /// </summary>
            private Schema AddDefinitionArray(Type type, string currentElement, int rank = 1)
            {
                if (type == null) {
                    throw new NullReferenceException(
                        $"Type reference not set to an instance of an object.",
                        new ArgumentException("Schema generation failed.", currentElement));
                }
                // The default rank of 1 covers generic enumerables; only IsArray callers pass a
                // real rank.
                if (rank < 1) {
                    throw new IndexOutOfRangeException(
                        $"Index was zero or negative.",
                        new ArgumentException("Schema generation failed.", currentElement));
                }
                string definitionArray = String.Empty;
                // For example, rank 3 gives the prefix "Array+Array+Array+".
                for (int i = 0; i < rank; i++) {
                    definitionArray += DefinitionsArray;
                }
                // These element groups mirror the scalar cases in BuildSchema so that equal
                // element types share one name.
                if (type == typeof(byte) || type == typeof(char) || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(UIntPtr)) {
                    definitionArray += DefinitionsPositiveInt;
                }
                else if (type == typeof(sbyte) || type == typeof(int) || type == typeof(short) || type == typeof(IntPtr)) {
                    definitionArray += DefinitionsArrayInteger;
                }
                else if (type == typeof(string) || type == typeof(Guid)) {
                    definitionArray += DefinitionsArrayString;
                }
                else if (type == typeof(byte[]) || type == typeof(decimal)) {
                    definitionArray += DefinitionsArrayBinary;
                }
                else if (type == typeof(double) || type == typeof(float)) {
                    definitionArray += DefinitionsArrayNumber;
                }
                else {
                    // Any other element type uses its readable full name; for example, List<Foo>
                    // gives "Array+Namespace.Foo".
                    definitionArray += GetGenericTypeName(type, type.FullName);
                }
                if (DefinitionExists(definitionArray)) {
                    return new DefinitionSchema(definitionArray);
                }
                if (rank > 1) {
                    // A multi-rank array is described as an array of arrays with one rank fewer;
                    // for example, an int[,] element type becomes a rank-1 array of int.
                    type = type.MakeArrayType(rank - 1);
                }
                return new DefinitionSchema(definitionArray, new ArraySchema(type));
            }

            /// <summary>
            /// Named definition shared by char and the unsigned types; it is built once per run and
            /// then reused by name.
            /// </summary>
            private Schema AddDefinitionPositiveInt()
            {
                if (DefinitionExists(DefinitionsPositiveInt)) {
                    return new DefinitionSchema(DefinitionsPositiveInt);
                }
                return new DefinitionSchema(DefinitionsPositiveInt, new IntegerSchema(default(SchemaKey<int>), new SchemaKey<int>(0)));
            }

            /// <summary>
            /// DateTimeOffset is described as a named object with a DateTime property and a
            /// TimeSpan Offset property.
            /// </summary>
            private Schema AddDefinitionDateTimeOffset()
            {
                if (DefinitionExists(DefinitionsDateTimeOffset)) {
                    return new DefinitionSchema(DefinitionsDateTimeOffset);
                }
                var properties = new Dictionary<string, Type>
                {
                    { DateTime, typeof(System.DateTime) },
                    { Offset, typeof(TimeSpan) }
                };
                return new DefinitionSchema(DefinitionsDateTimeOffset, new ObjectSchema(properties));
            }

            /// <summary>
            /// Builds a named enum definition from name/value pairs, or from the members'
            /// Description texts when every member has one.
            /// </summary>
            private Schema AddDefinitionEnum(Type type)
            {
                var definition = type.FullName;
                if (DefinitionExists(definition)) {
                    return new DefinitionSchema(definition);
                }

                var names = type.GetEnumNames();
                var values = type.GetEnumValues();
                if (names.Length != values.Length) {
                    throw new ArgumentException($"The number of names and the number of values must be equal in an enumeration.", type.FullName);
                }

                // For an enum, the public static members are its constants, each checked for a
                // DescriptionAttribute.
                var members = type.GetMembers(BindingFlags.Public | BindingFlags.Static);
                DescriptionAttribute[] descriptions = null;
                // An enum with no constants skips the search and ends up with an empty name/value
                // map.
                if (members.Length != 0) {
                    descriptions = new DescriptionAttribute[members.Length];
                    for(int i = 0; i < members.Length; i++) {
                        var attributes = members[i].GetCustomAttributes(typeof(DescriptionAttribute), false);
                        // If any constant lacks a description, all descriptions are dropped, so
                        // names and values are used for every constant.
                        if (attributes.Length == 0) {
                            descriptions = null;
                            break;
                        }
                        descriptions[i] = attributes[0] is DescriptionAttribute description ? description :
                            throw new InvalidCastException($"Unable to cast object of type '{attributes[0].GetType().FullName}' to type '{typeof(DescriptionAttribute).FullName}'.");
                    }
                }

                if (descriptions == null) {
                    var properties = new Dictionary<string, int>(names.Length);
                    for (int i = 0; i < names.Length; i++) {
                        // Convert.ToInt32 throws OverflowException for values outside the int
                        // range, for example an unsigned enum value above int.MaxValue.
                        properties.Add(names[i], Convert.ToInt32(values.GetValue(i)));
                    }
                    return new DefinitionSchema(definition, new EnumSchema(properties));
                }
                else {
                    // The description list must line up one-to-one with the enum names.
                    if (names.Length == descriptions.Length) {
                        var properties = new List<string>(names.Length);
                        for (int i = 0; i < names.Length; i++) {
                            properties.Add(descriptions[i].Description);
                        }
                        return new DefinitionSchema(definition, new EnumSchema(properties));
                    }
                    else {
                        throw new ArgumentException($"The number of names and the number of descriptions must be equal in an enumeration.", type.FullName);
                    }
                }
            }

            /// <summary>
            /// Rewrites reflection names of generic types into readable form, converting type
            /// arguments recursively.
            /// </summary>
            private static string GetGenericTypeName(Type type, string key)
            {
                // The backtick check skips arrays and other generic types whose name has no
                // backtick.
                if (type.IsGenericType && key.Contains('`')) {
                    Type[] types = type.GetGenericArguments();
                    List<string> typeNames = new List<string>();
                    foreach (Type t in types) {
                        typeNames.Add(GetGenericTypeName(t, t.FullName));
                    }
                    // For example, "System.Collections.Generic.Dictionary`2[[...]]" becomes
                    // "System.Collections.Generic.Dictionary<System.String, System.Int32>".
                    return $"{key.Substring(0, key.IndexOf('`'))}<{String.Join(", ", typeNames)}>";
                }
                return key;
            }
        }

#endregion
    }
}
