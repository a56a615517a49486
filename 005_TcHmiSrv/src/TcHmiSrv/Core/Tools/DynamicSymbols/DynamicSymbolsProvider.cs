/*
 * Keeps a thread-safe map of named symbols along with one merged, reference-counted table of the
 * JSON schema definitions those symbols carry, and answers server commands against that map. Every
 * change to the symbols takes one lock, updates the definition table and swaps in fresh lazily
 * built caches for the "ListSymbols" and "GetDefinitions" replies. All commands of a group are
 * started together. "GetSchema" and the two listing mappings are answered here, any other mapping
 * goes to the matching symbol's read or write, and commands whose mapping matches no symbol are
 * returned as unhandled. A nested resolver walks schemas in one of two ways: it follows a path to
 * a sub-schema, or it gathers the definition names a schema refers to so a returned schema carries
 * only the definitions it uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Internals.Collections.Generic.Extensions;
using Internals.Synchronization.Tasks.Extensions;
using Microsoft.VisualStudio.Threading;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.Json.Extensions;
using TcHmiSrv.Core.Tools.Resolving;
using TcHmiSrv.Core.Tools.Resolving.Handlers;

namespace TcHmiSrv.Core.Tools.DynamicSymbols
{
    /// <summary>
    /// Reads that need only the symbol map skip the lock, while writes and anything combining
    /// symbols with definitions take _symbolsDefinitionsLock.
    /// </summary>
    public class DynamicSymbolsProvider : IDictionary<string, Symbol>, IDisposable
    {
        /// <summary>
        /// A definition as held in the shared table, counting how many registered symbols brought
        /// it; the name stays in the table until that count drops to zero.
        /// </summary>
        private sealed class InternalDefinition : Definition
        {
            #region Fields

            /// <summary>
            /// Starts at 1 because an entry is only created when the first symbol with this
            /// definition name is registered; each further symbol bringing an equal definition adds
            /// one.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int _references = 1;

            #endregion

            #region Constructors

            private InternalDefinition(Value schema)
                : base(schema)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Passes the given definition on as the schema of a new counted entry that starts with
            /// one reference.
            /// </summary>
            public static InternalDefinition FromDefinition(Definition definition)
            {
                return new InternalDefinition(definition);
            }

            public void AddReference()
            {
                _references++;
            }

            /// <summary>
            /// Decrements but never below zero and returns what remains; RemoveDefinitions drops
            /// the entry from the table when this returns 0.
            /// </summary>
            public int RemoveReference()
            {
                if (_references > 0)
                {
                    _references--;
                }

                return _references;
            }

            #endregion
        }

        /// <summary>
        /// One-shot update callback for ConcurrentDictionary.AddOrUpdate: it hands back the new
        /// symbol and remembers the symbol it replaced, so the provider's AddOrUpdate can tell an
        /// insert from a replacement and release the replaced symbol's definitions.
        /// </summary>
        private sealed class SymbolUpdateHelper
        {
            #region Fields

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _key;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Symbol _newSymbol;

            #endregion

            #region Constructors

            public SymbolUpdateHelper(string key, Symbol newSymbol)
            {
                _key = key;
                _newSymbol = newSymbol;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Stays null when the key was newly inserted, because the update callback is then
            /// never invoked; AddOrUpdate relies on that to return true.
            /// </summary>
            public Symbol ExistingSymbol
            {
                get;
                private set;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Throws for a key other than the one it was built with and on a second call, so each
            /// helper records exactly one replaced symbol.
            /// </summary>
            public Symbol Update(string key, Symbol existingSymbol)
            {
                if (!string.Equals(_key, key, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("The key of the symbol to update does not equal the key of the existing symbol: " + _key + " != " + key);
                }

                if (ExistingSymbol != null)
                {
                    throw new InvalidOperationException("The symbol updater has already been used to update a symbol.");
                }

                ExistingSymbol = existingSymbol;
                return _newSymbol;
            }

            #endregion
        }

        /// <summary>
        /// Walks a JSON schema in one of two modes chosen by the references argument. With null it
        /// follows one path element into a sub-schema and throws when the schema can't be entered.
        /// With a list it visits the whole schema, adds every known definition name reached through
        /// "$ref" to the list, and must end with null. Lookups use the definition table passed in,
        /// so later changes to that table are seen.
        /// </summary>
        private class JsonSchemaReferenceResolver : ResolveHandler<Value>
        {
            /// <summary>
            /// Path-following variant returned by CreateSchemaResolver: for maps described by
            /// "additionalProperties" and arrays described by "items" it takes the path element
            /// itself as the key or index and returns the member schema wrapped in ElementValue.
            /// </summary>
            private sealed class JsonSchemaResolver : JsonSchemaReferenceResolver
            {
                /// <summary>
                /// Marks a schema reached through a map key or an array index; when the next step
                /// lands on such a value, the overrides below hand a plain Value to the base lookup
                /// instead of applying the key or index shortcut again.
                /// </summary>
                private sealed class ElementValue : Value
                {
                    #region Constructors

                    public ElementValue(Value value)
                        : base(value)
                    {
                    }

                    #endregion

                    #region Methods

                    /// <summary>
                    /// Rewraps the content as a plain Value so the base lookup no longer sees the
                    /// ElementValue marker.
                    /// </summary>
                    public override Value ToValue()
                    {
                        return new Value((Value)this);
                    }

                    #endregion
                }

                #region Constructors

                public JsonSchemaResolver(IDictionary<string, InternalDefinition> internalDefinitions, bool escapeUris)
                    : base(internalDefinitions, escapeUris)
                {
                }

                #endregion

                #region Methods

                /// <summary>
                /// For a map-like schema with "additionalProperties", any key not named in
                /// "properties" resolves to that schema.
                /// </summary>
                protected override Value ReadProperty(Value value, string element, ICollection<string> references)
                {
                    // This value was already reached by a key, so its plain form goes to the base
                    // lookup.
                    if (value is ElementValue)
                    {
                        return base.ReadProperty(value.ToValue(), element, references);
                    }

                    // Example: for {"properties":{"a":…},"additionalProperties":S}, element "a"
                    // falls through to the base lookup and yields the "a" schema, while element
                    // "x" returns S wrapped.
                    if (value.TryGetValue("additionalProperties", out var property) &&
                        !(value.TryGetValue("properties", out var properties) && properties.ContainsKey(element)))
                    {
                        return new ElementValue(property);
                    }

                    return base.ReadProperty(value, element, references);
                }

                protected override Value ReadItem(Value value, string element, ICollection<string> references)
                {
                    // This value was already reached by an index, so its plain form goes to the
                    // base lookup, which enters "items" with the current element.
                    if (value is ElementValue)
                    {
                        return base.ReadItem(value.ToValue(), element, references);
                    }

                    // Any index selects the single "items" schema; the element's value is not
                    // checked here.
                    if (value.TryGetValue("items", out var item))
                    {
                        return new ElementValue(item);
                    }

                    throw new ArgumentException("JSON array schema must contain the following property: " + "items", nameof(value));
                }

                #endregion
            }

            #region Fields

            /// <summary>
            /// A "$ref" such as "#/definitions/Point" is cut after its last '/' to get the
            /// definition name.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const char ReferenceSeparatorChar = '/';

            /// <summary>
            /// Joins the alternative keyword names in error messages.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private const string PropertySeparator = " or ";

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IDictionary<string, InternalDefinition> _internalDefinitions;

            /// <summary>
            /// When true, a reference name is percent-decoded before lookup, so "My%20Type" finds
            /// the definition "My Type".
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly bool _escapeUris;

            #endregion

            #region Constructors

            public JsonSchemaReferenceResolver(IDictionary<string, InternalDefinition> internalDefinitions, bool escapeUris)
            {
                _internalDefinitions = internalDefinitions ?? throw new ArgumentNullException(nameof(internalDefinitions));
                _escapeUris = escapeUris;
            }

            #endregion

            #region Properties

            protected sealed override string Description
            {
                get { return "JSON schema"; }
            }

            public sealed override bool CanWrite
            {
                get { return false; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Reads a string keyword such as "$ref" or "type": returns false when the key is
            /// absent, and throws ArgumentException when it is present but not a non-empty string.
            /// </summary>
            private static bool TryGetValue(Value root, string key, out string result)
            {
                root.ThrowIfNull(nameof(root));
                key.ThrowIfNullOrEmpty(nameof(key));

                if (root.TryGetValue(key, out var value))
                {
                    var type = value.Type;
                    if (type != ValueType.String)
                    {
                        throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "A '{0}' must be of type '{1}' instead of '{2}'.", key, ValueType.String, type), nameof(root));
                    }

                    var text = value.GetString();

                    if (string.IsNullOrEmpty(text))
                    {
                        throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Property '{0}' cannot contain an empty string.", key), nameof(root));
                    }

                    result = text;
                    return true;
                }

                result = null;
                return false;
            }

            /// <summary>
            /// In JSON Schema "additionalProperties" and "additionalItems" may be true or false
            /// instead of a schema; while gathering, only a non-boolean value is walked.
            /// </summary>
            private static bool IsAdditionalSchema(Value additional)
            {
                return (additional != null) && (additional.Type != ValueType.Bool);
            }

            /// <summary>
            /// Guards gathering mode, in which every nested walk must come back with null.
            /// </summary>
            private static void ThrowIfNotNull(Value value)
            {
                if (value != null)
                {
                    throw new InvalidOperationException("A non-null value was returned when resolving references.");
                }
            }

            /// <summary>
            /// Core walk shared by both modes: "$ref" is checked before "type", and the combining
            /// keywords are only looked at when neither is present and references are being
            /// gathered.
            /// </summary>
            private Value ReadElement(Value value, string element, ICollection<string> references)
            {
                value.ThrowIfNull(nameof(value));

                if (!value.IsMapOrStruct)
                {
                    throw new ArgumentException("Cannot resolve a JSON schema in a value of the following type: " + value.Type, nameof(value));
                }

                if (TryGetValue(value, "$ref", out var reference))
                {
                    // Example: "#/definitions/Point" has its last slash at index 13 and gives
                    // "Point"; "Point" without a slash is taken whole; "#/definitions/" throws.
                    var index = reference.LastIndexOf(ReferenceSeparatorChar);
                    string name;
                    if (index >= 0)
                    {
                        if (!reference.EndsWith(ReferenceSeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            name = reference.Substring(index + 1);
                        }
                        else
                        {
                            throw new ArgumentException("Reference cannot end with a slash: " + reference, nameof(value));
                        }
                    }
                    else
                    {
                        name = reference;
                    }

                    var referenceName = _escapeUris ? Uri.UnescapeDataString(name) : name;

                    // Only names held in the shared table are treated as known definitions.
                    if (_internalDefinitions.TryGetValue(referenceName, out var definition))
                    {
                        // Each name is listed and walked once, even if several places refer to it.
                        if (references != null)
                        {
                            // Returning null on a repeat also stops endless recursion when
                            // definitions refer to each other in a cycle.
                            if (references.Contains(referenceName))
                            {
                                return null;
                            }

                            references.Add(referenceName);
                        }

                        // In navigation mode the element is applied to the definition's schema as
                        // if it stood here; in gathering mode the definition is searched for
                        // further references.
                        return ReadElement(definition.ToValue(), element, references);
                    }

                    // An unknown name is an error only when following a path; while gathering it
                    // is skipped and not listed.
                    if (references == null)
                    {
                        throw new InvalidOperationException("Cannot find the following definition: " + referenceName);
                    }

                    return null;
                }

                if (TryGetValue(value, "type", out var type))
                {
                    switch (type)
                    {
                        case "object":
                            return ReadProperty(value, element, references);

                        case "array":
                            return ReadItem(value, element, references);

                        // A scalar (such as an integer enum) has no sub-elements. It is accepted
                        // only while gathering; a path that tries to go into it throws below.
                        default:
                            if (references != null)
                            {
                                return null;
                            }

                            break;
                    }

                    throw new ArgumentException("Cannot resolve a JSON schema of the following type: " + type, nameof(value));
                }

                // A path can't be followed into a schema that has neither "$ref" nor "type".
                if (references == null)
                {
                    throw new ArgumentException("JSON schema must contain one of the following properties: " + "$ref" + PropertySeparator + "type", nameof(value));
                }

                // Only the first of "allOf", "anyOf" and "oneOf" present is walked, in that order,
                // and "not" is walked only when none of them exists. GetSchema relies on this to
                // find a "$ref" that GetInsertionOfAttributes moved into an "allOf" array.
                if (value.TryGetValue("allOf", out var combined) ||
                    value.TryGetValue("anyOf", out combined) ||
                    value.TryGetValue("oneOf", out combined))
                {
                    if (!combined.IsVector)
                    {
                        throw new ArgumentException("Combined JSON schemas must be an array.", nameof(value));
                    }

                    foreach (Value item in combined)
                    {
                        ThrowIfNotNull(ReadElement(item, element, references));
                    }
                }
                else
                {
                    if (value.TryGetValue("not", out var negated))
                    {
                        ThrowIfNotNull(ReadElement(negated, element, references));
                    }
                }

                return null;
            }

            /// <summary>
            /// Navigation: a present "properties" map decides on its own and returns the entry for
            /// the element, so "additionalProperties" is only consulted when "properties" is
            /// missing. Gathering: every property schema is walked, then "additionalProperties" if
            /// it is a schema.
            /// </summary>
            protected virtual Value ReadProperty(Value value, string element, ICollection<string> references)
            {
                value.ThrowIfNull(nameof(value));

                if (value.TryGetValue("properties", out var properties))
                {
                    if (references == null)
                    {
                        element.ThrowIfNull(nameof(element));
                        return properties[element];
                    }

                    foreach (KeyValuePair<string, Value> pair in properties)
                    {
                        ThrowIfNotNull(ReadElement(pair.Value, element, references));
                    }
                }

                if (value.TryGetValue("additionalProperties", out var additional))
                {
                    if ((references == null) || IsAdditionalSchema(additional))
                    {
                        return ReadElement(additional, element, references);
                    }

                    return null;
                }

                if (references == null)
                {
                    throw new ArgumentException("JSON object schema must contain one of the following properties: " + "properties" + PropertySeparator + "additionalProperties", nameof(value));
                }

                return null;
            }

            /// <summary>
            /// Navigation returns whatever "items" yields for the element, so "additionalItems" is
            /// reached only when "items" is missing; gathering walks "items" and then a
            /// schema-valued "additionalItems".
            /// </summary>
            protected virtual Value ReadItem(Value value, string element, ICollection<string> references)
            {
                value.ThrowIfNull(nameof(value));

                if (value.TryGetValue("items", out var items))
                {
                    var definition = ReadElement(items, element, references);
                    if (references == null)
                    {
                        return definition;
                    }

                    ThrowIfNotNull(definition);
                }

                if (value.TryGetValue("additionalItems", out var additional))
                {
                    if ((references == null) || IsAdditionalSchema(additional))
                    {
                        return ReadElement(additional, element, references);
                    }

                    return null;
                }

                if (references == null)
                {
                    throw new ArgumentException("JSON array schema must contain one of the following properties: " + "items" + PropertySeparator + "additionalItems", nameof(value));
                }

                return null;
            }

            /// <summary>
            /// Entry point for ResolveHandler path walks: passing no reference list selects
            /// navigation mode.
            /// </summary>
            protected sealed override Value ReadElement(Value value, string element)
            {
                return ReadElement(value, element, null);
            }

            /// <summary>
            /// CanWrite is false, so schemas can only be read through this handler.
            /// </summary>
            protected sealed override Value WriteElement(Value current, string element, object value, Converter converter)
            {
                throw new NotSupportedException("Writing a " + Description + " is not supported.");
            }

            /// <summary>
            /// Gathers from the given root: the list keeps first-seen order, holds each name once,
            /// and includes only names found in the definition table.
            /// </summary>
            public IEnumerable<string> ResolveReferences(Value value)
            {
                var references = new List<string>();
                if (ReadElement(value, null, references) != null)
                {
                    throw new InvalidOperationException("Resolving references returned a non-null value.");
                }

                return references;
            }

            /// <summary>
            /// The new resolver gets this instance's definition table and URI setting, so it sees
            /// definitions added or removed later.
            /// </summary>
            public ResolveHandler<Value> CreateSchemaResolver()
            {
                return new JsonSchemaResolver(_internalDefinitions, _escapeUris);
            }

            #endregion
        }

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string ErrorMessageClearDefinitions = "Symbol must be null when clearing definitions.";

        /// <summary>
        /// When false, an exception from handling a command propagates out of HandleCommandsAsync;
        /// when true, it goes to HandleExceptionAsync, whose result decides whether the command
        /// counts as handled.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _handleException;

        /// <summary>
        /// Merged definitions of all registered symbols, keyed by name: hash-based without a
        /// comparer, otherwise sorted and matched by the comparer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<string, InternalDefinition> _internalDefinitions;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<string, Symbol> _symbols;

        /// <summary>
        /// Held for every change that touches _symbols and _internalDefinitions together, and for
        /// reads that combine them, so the reference counts match the registered symbols.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _symbolsDefinitionsLock = new object();

        /// <summary>
        /// Lets the blocking HandleCommands run the async pipeline through JoinableTaskFactory.Run;
        /// it is disposed in Dispose.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JoinableTaskContext _context = new JoinableTaskContext();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JoinableTaskFactory _factory;

        /// <summary>
        /// Gathering-mode resolver that GetSchema uses to find which definitions a schema refers
        /// to.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JsonSchemaReferenceResolver _schemaReferenceResolver;

        /// <summary>
        /// Path-following resolver that ResolveSchema uses to reach sub-schemas.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ResolveHandler<Value> _schemaResolver;

        /// <summary>
        /// Built on first use and replaced by a new Lazy on every change, so the next "ListSymbols"
        /// rebuilds it; volatile so command threads read the latest instance without taking the
        /// lock.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile Lazy<Value> _symbolsCache;

        /// <summary>
        /// Same replace-on-change scheme for the "GetDefinitions" reply, but it is swapped only
        /// after the table update has finished.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile Lazy<Value> _definitionsCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isDisposedLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Registers the definitions of each given symbol. A null symbol throws
        /// ArgumentNullException named after its key, and a name brought with differing values goes
        /// through DefinitionMismatchException.ThrowIfNotEqual. The resolvers and caches are set up
        /// only after the table is filled.
        /// </summary>
        protected DynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, IComparer<string> comparer, bool handleException, bool escapeUris)
        {
            _handleException = handleException;

            _internalDefinitions = CreateDictionary<string, InternalDefinition>(comparer);

            if (symbols == null)
            {
                _symbols = new ConcurrentDictionary<string, Symbol>();
            }
            else
            {
                // A duplicate key in the input makes the ConcurrentDictionary constructor throw
                // ArgumentException.
                _symbols = new ConcurrentDictionary<string, Symbol>(symbols);

                // Iterates through Symbols, which calls the virtual GetSymbols while this
                // constructor is still running.
                foreach (var pair in Symbols)
                {
                    AddDefinitions(pair.Value ?? throw new ArgumentNullException(pair.Key));
                }
            }

            _factory = new JoinableTaskFactory(_context);
            _schemaReferenceResolver = new JsonSchemaReferenceResolver(_internalDefinitions, escapeUris);
            _schemaResolver = _schemaReferenceResolver.CreateSchemaResolver();
            _symbolsCache = new Lazy<Value>(ListSymbols);
            _definitionsCache = new Lazy<Value>(GetDefinitions);
        }

        protected DynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, IComparer<string> comparer, bool handleException) : this(symbols, comparer, handleException, false)
        {
        }

        protected DynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, IComparer<string> comparer) : this(symbols, comparer, false)
        {
        }

        /// <summary>
        /// The public constructors pass no comparer, so definitions are held in an unsorted
        /// Dictionary; handleException and escapeUris default to false.
        /// </summary>
        public DynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, bool handleException, bool escapeUris) : this(symbols, null, handleException, escapeUris)
        {
        }

        public DynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols, bool handleException) : this(symbols, handleException, false)
        {
        }

        public DynamicSymbolsProvider(IEnumerable<KeyValuePair<string, Symbol>> symbols) : this(symbols, false)
        {
        }

        public DynamicSymbolsProvider(bool handleException, bool escapeUris) : this(null, handleException, escapeUris)
        {
        }

        public DynamicSymbolsProvider(bool handleException) : this(handleException, false)
        {
        }

        public DynamicSymbolsProvider() : this(false)
        {
        }

        #endregion

        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEnumerable<KeyValuePair<string, Symbol>> Symbols
        {
            // A derived class in this assembly can supply another view through GetSymbols; a null
            // result falls back to the full map.
            get { return GetSymbols(_symbols) ?? _symbols; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDictionary<string, Definition> ConvertedDefinitions
        {
            // Exposes the internal entries typed as Definition through the Convert upcast.
            get { return _internalDefinitions.ConvertValues<string, InternalDefinition, Definition>(Convert); }
        }

        public ReadOnlyDictionary<string, Definition> Definitions
        {
            get
            {
                // Built under the lock so it can't see the table in the middle of a change.
                lock (_symbolsDefinitionsLock)
                {
                    return new ReadOnlyDictionary<string, Definition>(ConvertedDefinitions);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// With a SortedDictionary the comparer also defines key equality, so two names it ranks as
        /// equal share one entry.
        /// </summary>
        private static IDictionary<TKey, TValue> CreateDictionary<TKey, TValue>(IComparer<TKey> comparer)
        {
            if (comparer == null)
            {
                return new Dictionary<TKey, TValue>();
            }

            return new SortedDictionary<TKey, TValue>(comparer);
        }

        private static Definition Convert(InternalDefinition internalDefinition)
        {
            return internalDefinition;
        }

        /// <summary>
        /// Returns the map that should receive the symbol's attributes. A schema without "$ref" is
        /// returned itself. One with "$ref" is replaced through the ref parameter by {"allOf":[{},
        /// original]}, and the new empty map is returned, so the attributes stand beside the
        /// reference instead of next to "$ref" in one object.
        /// </summary>
        private static Value GetInsertionOfAttributes(ref Value schema)
        {
            schema.ThrowIfNull(nameof(schema));

            if (!schema.ContainsKey("$ref"))
            {
                return schema;
            }

            var attributes = new Value
            {
                Type = ValueType.Map
            };

            schema = new Value
            {
                {
                    "allOf", new Value
                    {
                        attributes,
                        schema
                    }
                }
            };

            return attributes;
        }

        /// <summary>
        /// With required false an empty input yields null, so the caller can leave "definitions"
        /// out; otherwise a map is returned, possibly empty.
        /// </summary>
        private static Value GetDefinitions(IEnumerable<KeyValuePair<string, Definition>> definitions, bool required)
        {
            definitions.ThrowIfNull(nameof(definitions));

            if (!required && definitions.IsEmpty())
            {
                return null;
            }

            var map = new Value
            {
                Type = ValueType.Map
            };

            foreach (var pair in definitions)
            {
                map.Add(pair.Key, pair.Value);
            }

            return map;
        }

        /// <summary>
        /// Keeps the definitions whose name is in references. It is lazy, so it runs when
        /// GetDefinitions enumerates it, and matching uses default string equality rather than the
        /// table's comparer.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, Definition>> FilterDefinitions(IEnumerable<KeyValuePair<string, Definition>> definitions, IEnumerable<string> references)
        {
            definitions.ThrowIfNull(nameof(definitions));
            references.ThrowIfNull(nameof(references));

            return definitions.Where(pair => references.Contains(pair.Key));
        }

        /// <summary>
        /// For each name, an equal existing entry gains a reference and a new name is added with
        /// one. A mismatch throws partway through and leaves earlier names changed, which is why
        /// Add and AddOrUpdate first check the whole symbol with ThrowIfDefinitionsConflict.
        /// </summary>
        private void AddDefinitions(Symbol symbol)
        {
            if (symbol == null)
            {
                return;
            }

            foreach (var pair in symbol.Definitions)
            {
                var key = pair.Key;
                var definition = pair.Value;
                if (_internalDefinitions.TryGetValue(key, out var internalDefinition))
                {
                    DefinitionMismatchException.ThrowIfNotEqual("The specified new symbol contains a definition (first) with the same key as an existing definition (second) but a different value.", key, definition, internalDefinition);
                    internalDefinition.AddReference();
                    continue;
                }

                _internalDefinitions.Add(key, InternalDefinition.FromDefinition(definition));
            }
        }

        /// <summary>
        /// Only checks and changes nothing; a name not yet in the table is no conflict. A replacing
        /// symbol is checked against the table that still holds the replaced symbol's definitions,
        /// so it can't change the value of a name in use, even when only that symbol uses it.
        /// </summary>
        private void ThrowIfDefinitionsConflict(Symbol symbol)
        {
            foreach (var pair in symbol.Definitions)
            {
                if (_internalDefinitions.TryGetValue(pair.Key, out var internalDefinition))
                {
                    DefinitionMismatchException.ThrowIfNotEqual("The specified new symbol contains a definition (first) with the same key as an existing definition (second) but a different value.", pair.Key, pair.Value, internalDefinition);
                }
            }
        }

        /// <summary>
        /// Every name the symbol brings must be in the table (the indexer throws
        /// KeyNotFoundException otherwise) and must equal the stored value; the entry is removed
        /// when its count reaches zero.
        /// </summary>
        private void RemoveDefinitions(Symbol symbol)
        {
            if (symbol == null)
            {
                return;
            }

            foreach (var pair in symbol.Definitions)
            {
                var key = pair.Key;
                var definition = _internalDefinitions[key];
                DefinitionMismatchException.ThrowIfNotEqual("The specified existing symbol contains a definition (first) with the same key as an existing definition (second) but a different value.", key, pair.Value, definition);
                if (definition.RemoveReference() == 0 && !_internalDefinitions.Remove(key))
                {
                    throw new InvalidOperationException("Cannot remove internal definition: " + key);
                }
            }
        }

        /// <summary>
        /// New definitions are added before the replaced ones are released, so a name both symbols
        /// share goes from 1 to 2 and back to 1 and keeps its entry. The symbols cache is dropped
        /// before the table changes, and the definitions cache only after the change succeeds.
        /// </summary>
        private void UpdateDefinitions(Symbol newSymbol, Symbol existingSymbol, bool clear = false)
        {
            _symbolsCache = new Lazy<Value>(ListSymbols);

            // Clear mode accepts only two null symbols and empties the whole table at once.
            if (clear)
            {
                if (newSymbol != null)
                {
                    throw new ArgumentException(ErrorMessageClearDefinitions, nameof(newSymbol));
                }

                if (existingSymbol != null)
                {
                    throw new ArgumentException(ErrorMessageClearDefinitions, nameof(existingSymbol));
                }

                _internalDefinitions.Clear();
            }
            else
            {
                AddDefinitions(newSymbol);
                RemoveDefinitions(existingSymbol);
            }

            _definitionsCache = new Lazy<Value>(GetDefinitions);
        }

        /// <summary>
        /// Produces {"type":"object","definitions":{…},"properties":{name: schema,…}} and leaves
        /// "definitions" out when the table is empty. Symbol schemas and definitions are read under
        /// the lock so both reflect one state, and an empty key or a null symbol throws.
        /// </summary>
        private Value ListSymbols()
        {
            var properties = new Value
            {
                Type = ValueType.Map
            };

            Value definitions;

            lock (_symbolsDefinitionsLock)
            {
                foreach (var pair in Symbols)
                {
                    var key = pair.Key;

                    if (string.IsNullOrEmpty(key))
                    {
                        throw new InvalidOperationException("The key of a symbol is null or empty.");
                    }

                    var symbol = pair.Value ?? throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The value of symbol '{0}' is null.", key));
                    properties.Add(key, symbol.Schema);
                }

                definitions = GetDefinitions(ConvertedDefinitions, false);
            }

            var map = new Value
            {
                {
                    "type", "object"
                }
            };

            if (definitions != null)
            {
                map.Add("definitions", definitions);
            }

            map.Add("properties", properties);

            return map.ToJsonValue();
        }

        /// <summary>
        /// Returns {"definitions":{…}} in every case, with an empty map when no definitions are
        /// registered.
        /// </summary>
        private Value GetDefinitions()
        {
            Value definitions;

            lock (_symbolsDefinitionsLock)
            {
                definitions = new Value
                {
                    {
                        "definitions", GetDefinitions(ConvertedDefinitions, true)
                    }
                };
            }

            return definitions.ToJsonValue();
        }

        /// <summary>
        /// A symbol without a schema yields null, and a null queue returns the whole schema;
        /// otherwise the path-following resolver walks the queued elements to a sub-schema.
        /// </summary>
        private Value ResolveSchema(JsonSchemaValue schema, Queue<string> elements)
        {
            if (schema == null)
            {
                return null;
            }

            var value = schema.ToValue(true);
            return elements == null ? value : _schemaResolver.ReadElements(value, elements, true);
        }

        /// <summary>
        /// Removes the symbol and releases its definitions in one locked step; returns null when
        /// the key was absent.
        /// </summary>
        private Symbol TryRemove(string key)
        {
            lock (_symbolsDefinitionsLock)
            {
                if (_symbols.TryRemove(key, out var symbol))
                {
                    UpdateDefinitions(null, symbol);
                }

                return symbol;
            }
        }

        /// <summary>
        /// Adds the command to the shared bag when handling reports false; exceptions are not
        /// caught here and fault the task.
        /// </summary>
        private async Task HandleCommandAsync(Command command, Context context, ConcurrentBag<Command> unhandled)
        {
            unhandled.ThrowIfNull(nameof(unhandled));

            var success = await HandleCommandAsync(command, context).GetAwaitable();
            if (!success)
            {
                unhandled.Add(command);
            }
        }

        /// <summary>
        /// Lets derived classes in this assembly filter or reorder what enumeration, CopyTo and
        /// ListSymbols see; a null result falls back to the full map.
        /// </summary>
        internal virtual IEnumerable<KeyValuePair<string, Symbol>> GetSymbols(IDictionary<string, Symbol> symbols)
        {
            return symbols;
        }

        /// <summary>
        /// Marks the command successful with a zero extension result and an empty result string; it
        /// runs after every command that completes without an exception.
        /// </summary>
        protected virtual Task HandleSuccessAsync(Command command)
        {
            command.ThrowIfNull(nameof(command));

            command.Result = ErrorValue.HMI_SUCCESS;
            command.ExtensionResult = 0;
            command.ResultString = string.Empty;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The default throws the failure again, wrapped in DynamicSymbolException with the command
        /// attached, so with _handleException true an override is needed to report failures on the
        /// command instead. An override returning true counts the command as handled; false puts it
        /// in the unhandled list.
        /// </summary>
        protected virtual Task<bool> HandleExceptionAsync(Command command, Context context, Exception exception)
        {
            throw new DynamicSymbolException("Exception of type '" + typeof(DynamicSymbolException) + "' was thrown while handling commands in an instance of type '" + GetType() + "'.", command, exception);
        }

        /// <summary>
        /// Returns false only for a mapping that is neither a built-in name nor a symbol key; every
        /// other command that completes is marked successful through HandleSuccessAsync.
        /// </summary>
        protected async Task<bool> HandleCommandAsync(Command command, Context context)
        {
            command.ThrowIfNull(nameof(command));

            try
            {
                switch (command.Mapping)
                {
                    case "ListSymbols":
                        // Repeated requests reuse the same built value until a change replaces the
                        // cache.
                        command.ReadValue = _symbolsCache.Value;
                        break;

                    case "GetDefinitions":
                        command.ReadValue = _definitionsCache.Value;
                        break;

                    case "GetSchema":
                    {
                        if (command.WriteValue == null)
                        {
                            throw new TcHmiException(string.Format(CultureInfo.CurrentCulture, "The write value of command '{0}' is not set.", command.Name), ErrorValue.HMI_E_INVALID_PARAMETER);
                        }

                        var value = command.WriteValue;
                        var valueType = value.Type;
                        if (valueType != ValueType.String)
                        {
                            throw new TcHmiException(string.Format(CultureInfo.CurrentCulture, "The write value of command '{0}' must be of type '{1}' instead of '{2}'.", command.Name, ValueType.String, valueType), ErrorValue.HMI_E_TYPE_MISMATCH);
                        }

                        var key = (string) value;
                        if (string.IsNullOrEmpty(key))
                        {
                            throw new TcHmiException(string.Format(CultureInfo.CurrentCulture, "The write value of command '{0}' must not be an empty string.", command.Name), ErrorValue.HMI_E_INVALID_PARAMETER);
                        }

                        // The string is a full path whose first element names the symbol; an
                        // unknown symbol leaves ReadValue unset but still counts as success.
                        var schema = GetSchema(key);
                        if (schema != null)
                        {
                            command.ReadValue = schema.ToJsonValue();
                        }

                        break;
                    }

                    default:
                    {
                        // A mapping that is not a built-in name and not a symbol key is returned
                        // to the caller as unhandled.
                        if (!_symbols.TryGetValue(command.Mapping, out var symbol))
                        {
                            return false;
                        }

                        // Path elements after the mapping; the element-count checks below expect
                        // the symbol to dequeue the elements it handles.
                        var elements = ResolveHandler.CreateQueue(command.Path);
                        var value = command.WriteValue;
                        var asyncSymbol = symbol as AsyncSymbol;

                        // A write must use up the entire path, otherwise it throws.
                        if (value != null)
                        {
                            command.ReadValue = asyncSymbol != null ? await asyncSymbol.WriteAsync(elements, value, context).GetAwaitable() : symbol.Write(elements, value, context);

                            if (elements.Count != 0)
                            {
                                throw new InvalidOperationException("Elements queue must be empty.");
                            }

                            command.SubsymbolHandled = true;
                        }
                        else
                        {
                            // A read either uses up the whole path, which sets SubsymbolHandled,
                            // or leaves it untouched; with three elements, ending at 0 counts as
                            // handled, ending at 3 does not, and ending at 1 or 2 throws.
                            var initialElementsCount = elements.Count;
                            command.ReadValue = asyncSymbol != null ? await asyncSymbol.ReadAsync(elements, context).GetAwaitable() : symbol.Read(elements, context);

                            var count = elements.Count;
                            var handled = count == 0;
                            if (!handled && (count != initialElementsCount))
                            {
                                throw new InvalidOperationException("Elements queue must be either empty or the number of elements must not be changed.");
                            }

                            command.SubsymbolHandled = handled;
                        }

                        break;
                    }
                }

                await HandleSuccessAsync(command).GetAwaitable();
                return true;
            }
            catch (Exception ex)
            {
                // Without exception handling the bare throw keeps the original stack trace and
                // faults this command's task.
                if (!_handleException)
                {
                    throw;
                }

                return await HandleExceptionAsync(command, context, ex).GetAwaitable();
            }
        }

        public virtual IEnumerable<Command> HandleCommands(CommandGroup commands)
        {
            return HandleCommands(commands, null);
        }

        /// <summary>
        /// Blocks until all commands finish; JoinableTaskFactory.Run lets awaited continuations
        /// complete on the blocked thread.
        /// </summary>
        public virtual IEnumerable<Command> HandleCommands(CommandGroup commands, Context context)
        {
            return _factory.Run(() => HandleCommandsAsync(commands, context));
        }

        /// <summary>
        /// All commands are started before any is awaited, so they may run at the same time against
        /// the same symbols. If one throws, awaiting Task.WhenAll rethrows and no list is returned;
        /// otherwise the result holds the unhandled commands in no fixed order.
        /// </summary>
        public virtual async Task<IEnumerable<Command>> HandleCommandsAsync(CommandGroup commands, Context context)
        {
            commands.ThrowIfNull(nameof(commands));

            var unhandled = new ConcurrentBag<Command>();
            var tasks = new List<Task>();

            foreach (var command in commands)
            {
                tasks.Add(HandleCommandAsync(command, context, unhandled));
            }

            await Task.WhenAll(tasks).GetAwaitable();
            return unhandled.ToList();
        }

        /// <summary>
        /// Returns null for an unknown key. For the whole symbol its attributes are merged in; for
        /// a sub-element only the resolved schema is returned. Then only those of the symbol's own
        /// definitions that the final schema refers to are attached under "definitions".
        /// </summary>
        public Value GetSchema(string key, Queue<string> elements)
        {
            lock (_symbolsDefinitionsLock)
            {
                if (_symbols.TryGetValue(key, out var symbol))
                {
                    if (symbol == null)
                    {
                        throw new InvalidOperationException("Symbol cannot be null: " + key);
                    }

                    // Taken before resolving, because the resolver may take elements from the
                    // queue.
                    var noElements = elements.IsEmptyCollection();
                    var schema = ResolveSchema(symbol.ReadValue, elements);

                    // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
                    if (schema == null)
                    {
                        // When there is no schema, an empty map is returned instead, holding the
                        // attributes if the whole symbol was requested.
                        schema = new Value
                        {
                            Type = ValueType.Map
                        };

                        if (noElements)
                        {
                            var attributes = symbol.Attributes;
                            if (attributes != null)
                            {
                                foreach (var attribute in attributes)
                                {
                                    schema.Add(attribute.Key, attribute.Value);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (noElements)
                        {
                            var attributes = symbol.Attributes;
                            if ((attributes != null) && attributes.Any())
                            {
                                // Example: schema {"$ref":"#/definitions/A"} with attribute
                                // {"readOnly":true} becomes
                                // {"allOf":[{"readOnly":true},{"$ref":"#/definitions/A"}]}.
                                var attachment = GetInsertionOfAttributes(ref schema);
                                foreach (var attribute in attributes)
                                {
                                    attachment.Add(attribute.Key, attribute.Value);
                                }
                            }
                        }

                        var definitions = symbol.Definitions;
                        // The reference walk runs after attributes are inserted, so a "$ref" moved
                        // into "allOf" is still found. A symbol with definitions A and B whose
                        // schema refers only to A gets only A, plus B if A itself refers to B.
                        var value = definitions.IsEmptyCollection() ? null : GetDefinitions(FilterDefinitions(definitions, _schemaReferenceResolver.ResolveReferences(schema)), false);

                        // ReSharper disable once InvertIf
                        if (value != null)
                        {
                            schema.Add("definitions", value);
                        }
                    }

                    return schema;
                }
            }

            return null;
        }

        /// <summary>
        /// The first element names the symbol; an empty queue makes Queue.Dequeue throw
        /// InvalidOperationException.
        /// </summary>
        public Value GetSchema(Queue<string> elements)
        {
            elements.ThrowIfNull(nameof(elements));

            return GetSchema(elements.Dequeue(), elements);
        }

        public Value GetSchema(string path)
        {
            return GetSchema(ResolveHandler.CreateQueue(path));
        }

        /// <summary>
        /// Returns true when the key was new and false when an existing symbol was replaced.
        /// Definitions are checked before the map changes, and the replaced symbol's definitions
        /// are released after the new ones are added.
        /// </summary>
        public bool AddOrUpdate(string key, Symbol value)
        {
            value.ThrowIfNull(nameof(value));

            var helper = new SymbolUpdateHelper(key, value);

            lock (_symbolsDefinitionsLock)
            {
                ThrowIfDefinitionsConflict(value);

                // ReSharper disable once ExceptionNotDocumented
                var newSymbol = _symbols.AddOrUpdate(key, value, helper.Update);

                // ConcurrentDictionary.AddOrUpdate returns either the added value or the
                // callback's result, and both are value here.
                if (!ReferenceEquals(newSymbol, value))
                {
                    throw new InvalidOperationException("The symbol that was added does not equal the value that is specified.");
                }

                var existingSymbol = helper.ExistingSymbol;
                UpdateDefinitions(newSymbol, existingSymbol);

                return existingSymbol == null;
            }
        }

        #endregion

        #region IDictionary<string,Symbol> Members

        /// <summary>
        /// Keys, Values, Count and key lookups read the concurrent map directly, while enumeration
        /// and CopyTo go through Symbols, so a derived GetSymbols changes what enumeration yields
        /// but not these counts.
        /// </summary>
        public ICollection<string> Keys
        {
            get { return _symbols.Keys; }
        }

        public ICollection<Symbol> Values
        {
            get { return _symbols.Values; }
        }

        public int Count
        {
            get { return _symbols.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public Symbol this[string key]
        {
            get { return _symbols[key]; }
            // Setting goes through AddOrUpdate, so it adds or replaces while keeping definitions
            // in step; a null value throws.
            set { AddOrUpdate(key, value); }
        }

        public void Add(string key, Symbol value)
        {
            value.ThrowIfNull(nameof(value));

            lock (_symbolsDefinitionsLock)
            {
                // The conflict check runs only for a new key, so a duplicate key reports the
                // duplicate-key error rather than a definition mismatch.
                if (!_symbols.ContainsKey(key))
                {
                    ThrowIfDefinitionsConflict(value);
                }

                if (!_symbols.TryAdd(key, value))
                {
                    throw new ArgumentException("An item with the same key has already been added. Key: " + key, nameof(key));
                }

                UpdateDefinitions(value, null);
            }
        }

        public bool ContainsKey(string key)
        {
            return _symbols.ContainsKey(key);
        }

        /// <summary>
        /// Returns false when the key was absent; otherwise the symbol's definitions are released
        /// too.
        /// </summary>
        public bool Remove(string key)
        {
            return TryRemove(key) != null;
        }

        public bool TryGetValue(string key, out Symbol value)
        {
            return _symbols.TryGetValue(key, out value);
        }

        void ICollection<KeyValuePair<string, Symbol>>.Add(KeyValuePair<string, Symbol> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removing every symbol empties the whole definition table at once instead of counting
        /// down each entry.
        /// </summary>
        public void Clear()
        {
            lock (_symbolsDefinitionsLock)
            {
                _symbols.Clear();
                UpdateDefinitions(null, null, true);
            }
        }

        bool ICollection<KeyValuePair<string, Symbol>>.Contains(KeyValuePair<string, Symbol> item)
        {
            // Symbols in the map are not null, since every way of adding rejects null, so Equals
            // can be called directly.
            return TryGetValue(item.Key, out var symbol) && symbol.Equals(item.Value);
        }

        /// <summary>
        /// Copies Symbols into a list first, so a derived GetSymbols decides what is copied;
        /// List.CopyTo throws when the target array is too small.
        /// </summary>
        public void CopyTo(KeyValuePair<string, Symbol>[] array, int arrayIndex)
        {
            var list = new List<KeyValuePair<string, Symbol>>(Symbols);
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes by key first and compares afterwards, so on a value mismatch the entry stays
        /// removed and ArgumentException is thrown.
        /// </summary>
        bool ICollection<KeyValuePair<string, Symbol>>.Remove(KeyValuePair<string, Symbol> item)
        {
            var key = item.Key;
            var symbol = TryRemove(key);
            var removed = symbol != null;

            if (removed && !symbol.Equals(item.Value))
            {
                throw new ArgumentException("The value of the specified key/value pair does not equal the value of the removed item: " + key, nameof(item));
            }

            return removed;
        }

        public IEnumerator<KeyValuePair<string, Symbol>> GetEnumerator()
        {
            return Symbols.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// Only the first call has an effect; the JoinableTaskContext is disposed only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_isDisposedLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                if (disposing)
                {
                    _context.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
