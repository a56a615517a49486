/*
 * Reads and writes one named or indexed element of an arbitrary object through reflection.
 * ReadElement and WriteElement try targets in the same fixed order, each gated by IncludeFlags. A
 * non-negative integer element goes first to generic lists, non-generic lists, arrays and, for
 * reads only, any enumerable. After that, each element is tried as a generic dictionary key, a
 * non-generic dictionary key, a property name and a field name. The first match wins, and when
 * nothing matches a MissingMemberException names the runtime type and the element. Writes return
 * the value read back after storing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TcHmiSrv.Core.General;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    /// <summary>
    /// Represents a class that provides resolve functionality for general objects.
    /// </summary>
    public class ObjectResolver : Resolver
    {
        #region Constants

        /// <summary>
        /// Name of ICollection&lt;T&gt;.IsReadOnly, checked before generic list and dictionary
        /// writes so that read-only generic collections fall through to the later lookups.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameIsReadOnly = "IsReadOnly";

        /// <summary>
        /// Name of the Count property found on a collection interface, used to bounds-check an
        /// integer index before the indexer is called.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string PropertyNameCount = "Count";

        /// <summary>
        /// Name of ContainsKey, invoked so that dictionary reads and writes only touch keys that
        /// already exist.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string MethodNameContainsKey = "ContainsKey";

        /// <summary>
        /// Value used to lookup for matches.
        /// </summary>
        /// <remarks>
        /// Default value is <see cref="BindingFlags.Instance"/> | <see cref="BindingFlags.Public"/> | <see cref="BindingFlags.Static"/>.
        /// </remarks>
        public const BindingFlags DefaultLookup = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static;

        #endregion

        #region ctor

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectResolver"/> class.
        /// </summary>
        /// <param name="includeFlags">Determines whether to include generic dictionaries and lists.</param>
        /// <param name="bindingFlags">Value used to lookup for matches.</param>
        public ObjectResolver(IncludeFlags includeFlags, BindingFlags bindingFlags)
        {
            // Both values are stored unchanged. IncludeFlags selects which lookups run, and
            // BindingFlags is passed to every GetProperty, GetProperties and GetField call.
            IncludeFlags = includeFlags;
            BindingFlags = bindingFlags;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectResolver"/> class.
        /// </summary>
        /// <param name="includeFlags">Determines whether to include generic dictionaries and lists.</param>
        public ObjectResolver(IncludeFlags includeFlags)
            : this(includeFlags, DefaultLookup)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectResolver"/> class.
        /// </summary>
        /// <param name="bindingFlags">Value used to lookup for matches.</param>
        public ObjectResolver(BindingFlags bindingFlags)
            : this(IncludeFlags.All, bindingFlags)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Determines whether to include currently supported sub-elements or not.
        /// </summary>
        public IncludeFlags IncludeFlags { get; }

        /// <summary>
        /// Value used to lookup for matches.
        /// </summary>
        public BindingFlags BindingFlags { get; }

        #endregion

        #region Methods

        #region Helpers

        /// <summary>
        /// Builds the one-element argument array that PropertyInfo.GetValue and SetValue expect for
        /// a single-parameter indexer.
        /// </summary>
        private static object[] WrapIndex(object index)
        {
            return new object[] { index };
        }

        /// <summary>
        /// Converts the textual element to the dictionary key type with invariant culture and wraps
        /// it as indexer arguments. Any conversion failure yields null, so that interface is
        /// skipped instead of failing the lookup. For example, "42" with key type int gives { 42 },
        /// while "abc" with key type int gives null.
        /// </summary>
        private static object[] GetIndexes(string element, Type type)
        {
            try { return WrapIndex(Convert.ChangeType(element, type, CultureInfo.InvariantCulture)); }
            catch { return null; }
        }

        /// <summary>
        /// Returns null instead of reading when the property has no getter, so a write through a
        /// setter-only property or indexer still succeeds and reports null as its result.
        /// </summary>
        private static object GetValueOrNull(PropertyInfo property, object current, object[] index)
        {
            property.ThrowIfNull(nameof(property));
            if (!property.CanRead) { return null; }
            return property.GetValue(current, index);
        }

        #endregion

        /// <summary>
        /// True when any bit of the given flags is set in IncludeFlags, unlike Enum.HasFlag used
        /// elsewhere in this class, which needs all bits. If the argument combines several flags,
        /// one enabled flag is enough.
        /// </summary>
        private bool HasFlags(IncludeFlags includeFlags)
        {
            return (IncludeFlags & includeFlags) != 0;
        }

        /// <summary>
        /// Filter passed to Type.FindInterfaces. It matches an interface whose generic type
        /// definition equals the criteria type or appears in a criteria array, so a closed
        /// IList&lt;string&gt; matches typeof(IList&lt;&gt;). Non-generic interfaces never match.
        /// </summary>
        private bool FilterType(Type type, object filterCriteria)
        {
            type.ThrowIfNull(nameof(type));
            filterCriteria.ThrowIfNull(nameof(filterCriteria));

            if (type.IsGenericType)
            {
                if (filterCriteria is Type filterType && type.GetGenericTypeDefinition() == filterType) { return true; }
                if (filterCriteria is Type[] filterTypes && filterTypes.Contains(type.GetGenericTypeDefinition())) { return true; }
            }
            return false;
        }

        #endregion

        #region Overrides

        /// <inheritdoc/>
        public override bool CanResolve(Type type) => true;

        /// <inheritdoc/>
        public sealed override object ReadElement(object current, string element)
        {
            // A null element means the object itself, and it is answered before the null check, so
            // a null current is returned as is.
            if (element is null) { return current; }

            current.ThrowIfNull(nameof(current));

            var type = current.GetType();

            // Only a non-negative integer element enters the index branch, so "-1" or "name" go
            // straight to the dictionary and member lookups. An index out of range for every
            // collection kind also falls through: "5" on a three-item list ends in the later
            // lookups and usually in a MissingMemberException.
            if (HasFlags(IncludeFlags.Collections) && int.TryParse(element, out var result) && result >= 0)
            {
                if (IncludeFlags.HasFlag(IncludeFlags.GenericLists))
                {
                    // Collects each implemented IList<> or IReadOnlyList<> interface. A type
                    // implementing both is visited per interface, but the first successful read
                    // returns.
                    var genericInterfaces = type.FindInterfaces(FilterType, s_listTypes);
                    foreach (var genericType in genericInterfaces)
                    {
                        // Count is declared on the base collection interfaces rather than on the
                        // list interfaces themselves, so the inherited interfaces are searched for
                        // it; for IList<T> it is found on ICollection<T>.
                        var interfaces = genericType.GetInterfaces();
                        foreach (var @interface in interfaces)
                        {
                            var propertyCount = @interface.GetProperty(PropertyNameCount);
                            if (propertyCount is not null)
                            {
                                var count = (int)propertyCount.GetValue(current);
                                if (count > result)
                                {
                                    // The indexer is taken from the concrete type as the first
                                    // readable property with one int parameter. For a List<string>
                                    // with three items and element "1", this is Item[int], which
                                    // returns the second item.
                                    var properties = type.GetProperties(BindingFlags);
                                    foreach (var property in properties)
                                    {
                                        if (property.CanRead)
                                        {
                                            var propertyParameters = property.GetIndexParameters();
                                            if (propertyParameters.Length == 1)
                                            {
                                                var propertyParameter = propertyParameters[0];
                                                if (propertyParameter.ParameterType == typeof(int))
                                                {
                                                    return property.GetValue(current, WrapIndex(result));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Non-generic fallback for lists not matched above, bounded by IList.Count.
                if (IncludeFlags.HasFlag(IncludeFlags.NonGenericLists))
                {
                    if (current is IList list && list.Count > result)
                    {
                        return list[result];
                    }
                }

                // Array.Length bounds the index before Array.GetValue reads it.
                if (IncludeFlags.HasFlag(IncludeFlags.Arrays))
                {
                    if (current is Array array && array.Length > result)
                    {
                        return array.GetValue(result);
                    }
                }

                // Last resort for any enumerable: it walks entries counting from zero and returns
                // the entry at the index, so the cost grows with the index. A string is enumerable
                // here, so "1" on "abc" yields the char 'b'. A shorter sequence just ends the loop
                // and lookup continues below.
                if (IncludeFlags.HasFlag(IncludeFlags.Enumerables))
                {
                    if (current is IEnumerable enumerable)
                    {
                        var index = 0;
                        foreach (var entry in enumerable)
                        {
                            if (index == result) { return entry; }
                            ++index;
                        }
                    }
                }
            }

            // Covers both IDictionary<,> and IReadOnlyDictionary<,>. The element is converted to
            // each interface's key type, and the entry is read only when ContainsKey reports it,
            // so a missing key falls through to the later lookups.
            if (IncludeFlags.HasFlag(IncludeFlags.GenericDictionaries))
            {
                var genericInterfaces = type.FindInterfaces(FilterType, s_dictionaryTypes);
                foreach (var genericType in genericInterfaces)
                {
                    var args = genericType.GetGenericArguments();
                    var keyType = args[0];

                    var indexes = GetIndexes(element, keyType);
                    if (indexes is not null)
                    {
                        var containsKey = genericType.GetMethod(MethodNameContainsKey);
                        if (containsKey is not null && (bool)containsKey.Invoke(current, indexes))
                        {
                            // The indexer is the first readable single-parameter property whose
                            // parameter type equals the key type. For Dictionary<int,string> and
                            // element "7", the key 7 is passed to Item[int].
                            var properties = type.GetProperties(BindingFlags);
                            foreach (var property in properties)
                            {
                                if (property.CanRead)
                                {
                                    var propertyParameters = property.GetIndexParameters();
                                    if (propertyParameters.Length == 1)
                                    {
                                        var propertyParameter = propertyParameters[0];
                                        if (propertyParameter.ParameterType == keyType)
                                        {
                                            return property.GetValue(current, indexes);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Non-generic dictionaries use the element string itself as the key, so a Hashtable
            // keyed by the integer 1 is not matched by "1".
            if (IncludeFlags.HasFlag(IncludeFlags.NonGenericDictionaries))
            {
                if (current is IDictionary dictionary && dictionary.Contains(element))
                {
                    return dictionary[element];
                }
            }

            // Members are matched by name under the configured BindingFlags, which by default also
            // include static members. A property without a getter is skipped here.
            if (IncludeFlags.HasFlag(IncludeFlags.Properties))
            {
                var property = type.GetProperty(element, BindingFlags);
                if (property is not null && property.CanRead)
                {
                    return property.GetValue(current);
                }
            }

            if (IncludeFlags.HasFlag(IncludeFlags.Fields))
            {
                var field = type.GetField(element, BindingFlags);
                if (field is not null)
                {
                    return field.GetValue(current);
                }
            }

            // Reached when no enabled lookup matched, including out-of-range indexes and absent
            // keys.
            throw new MissingMemberException(type.FullName, element);
        }

        /// <inheritdoc/>
        public sealed override object WriteElement(object current, string element, object value, Converter converter)
        {
            // Unlike ReadElement, current is required even when element is null, because its
            // runtime type is the conversion target.
            current.ThrowIfNull(nameof(current));
            converter.ThrowIfNull(nameof(converter));

            var type = current.GetType();

            // A null element means replacing the object itself. Nothing is mutated, and the
            // converted value is returned for the caller to use as the new object.
            if (element is null)
            {
                return converter(value, type);
            }

            // Uses the same index branch as ReadElement but has no enumerable fallback, so a
            // numeric element on a plain sequence goes on to the dictionary and member lookups.
            if (HasFlags(IncludeFlags.Collections) && int.TryParse(element, out var result) && result >= 0)
            {
                if (IncludeFlags.HasFlag(IncludeFlags.GenericLists))
                {
                    // Only IList<> is considered here, not IReadOnlyList<>. IsReadOnly and Count
                    // are read through ICollection<T>, closed over the list's element type.
                    var genericInterfaces = type.FindInterfaces(FilterType, typeof(System.Collections.Generic.IList<>));
                    foreach (var interfaceType in genericInterfaces)
                    {
                        var genericTypes = interfaceType.GetGenericArguments();
                        var collectionType = s_collectionType.MakeGenericType(genericTypes);
                        var isReadOnlyProperty = collectionType.GetProperty(PropertyNameIsReadOnly);
                        if (isReadOnlyProperty is not null && !(bool)isReadOnlyProperty.GetValue(current))
                        {
                            var countProperty = collectionType.GetProperty(PropertyNameCount);
                            if (countProperty is not null)
                            {
                                var count = (int)countProperty.GetValue(current);
                                if (count > result)
                                {
                                    // The value is converted to the list element type before
                                    // Item[int] is set, and the stored value is read back as the
                                    // result.
                                    var properties = type.GetProperties(BindingFlags);
                                    foreach (var property in properties)
                                    {
                                        if (property.CanWrite)
                                        {
                                            var propertyParameters = property.GetIndexParameters();
                                            if (propertyParameters.Length == 1)
                                            {
                                                var propertyParameter = propertyParameters[0];
                                                if (propertyParameter.ParameterType == typeof(int))
                                                {
                                                    var indexes = WrapIndex(result);
                                                    property.SetValue(current, converter(value, genericTypes[0]), indexes);
                                                    return GetValueOrNull(property, current, indexes);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Non-generic lists must be writable and long enough, and they store value as
                // given, without calling converter.
                if (IncludeFlags.HasFlag(IncludeFlags.NonGenericLists))
                {
                    if (current is IList list && !list.IsReadOnly && list.Count > result)
                    {
                        list[result] = value;
                        return list[result];
                    }
                }

                // The value is converted to the element type from Type.GetElementType before
                // Array.SetValue stores it.
                if (IncludeFlags.HasFlag(IncludeFlags.Arrays))
                {
                    if (current is Array array && array.Length > result)
                    {
                        array.SetValue(converter(value, type.GetElementType()), result);
                        return array.GetValue(result);
                    }
                }
            }

            // Only IDictionary<,> is written here; IReadOnlyDictionary<,> matches in ReadElement
            // but not in this method.
            if (IncludeFlags.HasFlag(IncludeFlags.GenericDictionaries))
            {
                var genericInterfaces = type.FindInterfaces(FilterType, s_dictionaryType);
                foreach (var interfaceType in genericInterfaces)
                {
                    var args = interfaceType.GetGenericArguments();
                    var keyType = args[0];

                    var indexes = GetIndexes(element, keyType);
                    if (indexes is not null)
                    {
                        var valueType = args[1];

                        var pairType = s_pairType.MakeGenericType(keyType, valueType);
                        var collectionType = s_collectionType.MakeGenericType(pairType);
                        var isReadOnlyProperty = collectionType.GetProperty(PropertyNameIsReadOnly);
                        // The read-only check goes through ICollection<KeyValuePair<TKey,TValue>>,
                        // the collection interface a dictionary inherits.
                        if (isReadOnlyProperty is not null && !(bool)isReadOnlyProperty.GetValue(current))
                        {
                            var dictionaryType = s_dictionaryType.MakeGenericType(keyType, valueType);
                            var containsKey = dictionaryType.GetMethod(MethodNameContainsKey);
                            // Writes go to existing keys only. Writing "b" into a dictionary
                            // holding just "a" adds nothing and falls through, usually to a
                            // MissingMemberException.
                            if (containsKey is not null && (bool)containsKey.Invoke(current, indexes))
                            {
                                var properties = type.GetProperties(BindingFlags);
                                foreach (var property in properties)
                                {
                                    if (property.CanWrite)
                                    {
                                        var propertyParameters = property.GetIndexParameters();
                                        if (propertyParameters.Length == 1)
                                        {
                                            var propertyParameter = propertyParameters[0];
                                            if (propertyParameter.ParameterType == keyType)
                                            {
                                                // The value is converted to the dictionary's value
                                                // type, and the entry is read back as the result.
                                                property.SetValue(current, converter(value, valueType), indexes);
                                                return GetValueOrNull(property, current, indexes);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Non-generic dictionaries use the element string as the key, require that key to
            // exist, and store value without conversion.
            if (IncludeFlags.HasFlag(IncludeFlags.NonGenericDictionaries))
            {
                if (current is IDictionary dictionary && !dictionary.IsReadOnly && dictionary.Contains(element))
                {
                    dictionary[element] = value;
                    return dictionary[element];
                }
            }

            // A property needs a setter. The value is converted to the property type and then read
            // back, which yields null if the property has no getter.
            if (IncludeFlags.HasFlag(IncludeFlags.Properties))
            {
                var property = type.GetProperty(element, BindingFlags);
                if (property is not null && property.CanWrite)
                {
                    property.SetValue(current, converter(value, property.PropertyType));
                    return GetValueOrNull(property, current, null);
                }
            }

            // A field is written after conversion to the field type, and the field is read back as
            // the result.
            if (IncludeFlags.HasFlag(IncludeFlags.Fields))
            {
                var field = type.GetField(element, BindingFlags);
                if (field is not null)
                {
                    field.SetValue(current, converter(value, field.FieldType));
                    return field.GetValue(current);
                }
            }

            throw new MissingMemberException(type.FullName, element);
        }

        #endregion

        #region Private stuff

        /// <summary>
        /// Open generic definitions that are closed at run time with MakeGenericType to reach
        /// members of ICollection&lt;T&gt; and ICollection&lt;KeyValuePair&lt;TKey,TValue&gt;&gt;.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_pairType = typeof(KeyValuePair<,>);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_collectionType = typeof(System.Collections.Generic.ICollection<>);

        /// <summary>
        /// The single dictionary interface used for writes and for closing ContainsKey over the key
        /// and value types.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_dictionaryType = typeof(System.Collections.Generic.IDictionary<,>);

        /// <summary>
        /// Interface sets matched by ReadElement, which accepts the read-only variants as well.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type[] s_dictionaryTypes = { typeof(System.Collections.Generic.IDictionary<,>), typeof(System.Collections.Generic.IReadOnlyDictionary<,>) };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type[] s_listTypes = { typeof(System.Collections.Generic.IList<>), typeof(System.Collections.Generic.IReadOnlyList<>) };

        /// <summary>
        /// Gets an instance of the <see cref="ObjectResolver"/> class with default settings.
        /// </summary>
        public static ObjectResolver DefaultResolver { get; } = new ObjectResolver(IncludeFlags.All, DefaultLookup);

        #endregion
    }
}
