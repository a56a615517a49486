/*
 * Defines the settings that control how dynamic symbol definitions are built, definitions and
 * named symbols that compare by content, a resolver base that walks a path one segment at a time,
 * an exception that records where resolution failed, and event argument types. A Definition stores
 * its member selection, binding flags, ignored element names and depth limit in one BuildInfo
 * value, so both its equality and its hash include those settings. Resolve splits the path, looks
 * up the first segment through the subclass's GetObjectByName, and recurses on the remainder until
 * the path is empty.
 */
namespace Internals.Functions
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Items of type T use their own GetHashCode. Any other item is passed to the base
    /// implementation along with the recursive flag. The constructor is private, so Default is the
    /// only instance for each closed T.
    /// </summary>
    internal class HashCodeHelper<T> : HashCodeHelper
    {
        private HashCodeHelper() { }

        protected override int GetHashCode(object item, bool recursive)
        {
            return item is T t ? t.GetHashCode() : base.GetHashCode(item, recursive);
        }

        public static HashCodeHelper Default { get; } = new HashCodeHelper<T>();
    }


    /// <summary>
    /// Static, so a value set here is shared by every reader in the process.
    /// </summary>
    internal static class HashCodeHelperSettings
    {
        public static bool UseDeterministicStringHashAlgorithm { get; set; }

        public static int CollectionHashSeedValue { get; set; }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// A default(BuildInfo) has null IgnoreElements and a MaxDepth of 0. The Definition
    /// constructors supply uint.MaxValue instead.
    /// </summary>
    public struct BuildInfo
    {
        public IncludeMembers Members { get; set; }

        public BindingFlags BindingAttr { get; set; }

        public ICollection<string> IgnoreElements { get; set; }

        public uint MaxDepth { get; set; }

        public BuildInfo(IncludeMembers members, BindingFlags bindingAttr, ICollection<string> ignoreElements, uint maxDepth)
        {
            Members = members;
            BindingAttr = bindingAttr;
            IgnoreElements = ignoreElements;
            MaxDepth = maxDepth;
        }

        /// <summary>
        /// The scalar settings are checked first because they are cheap. IgnoreElements is then
        /// compared element by element in enumeration order, not as a set: {"a","b"} and {"b","a"}
        /// are unequal even though their counts match.
        /// </summary>
        public static bool operator ==(BuildInfo current, BuildInfo other)
        {
            if (current.MaxDepth != other.MaxDepth || current.Members != other.Members || current.BindingAttr != other.BindingAttr)
            {
                return false;
            }

            // Null is equal only to null. An empty collection and a null collection compare
            // unequal, because this check runs before the count check.
            if (current.IgnoreElements == null || other.IgnoreElements == null)
            {
                return current.IgnoreElements == other.IgnoreElements;
            }

            if (current.IgnoreElements.Count != other.IgnoreElements.Count)
            {
                return false;
            }

            // ICollection has no indexer, so both collections are copied into arrays before the
            // pairs are compared by position.
            var curElements = current.IgnoreElements;
            var othElements = other.IgnoreElements;
            var index = 0;
            var buffer0 = new string[curElements.Count];

            foreach (var element in curElements) buffer0[index++] = element;

            index = 0;
            var buffer1 = new string[othElements.Count];

            foreach (var element in othElements) buffer1[index++] = element;

            for (var i = 0; i < buffer0.Length; i++)
            {
                if (buffer0[i] != buffer1[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool operator !=(BuildInfo current, BuildInfo other) => !(current == other);

        public override bool Equals(object obj)
        {
            return obj is BuildInfo info && this == info;
        }

        /// <summary>
        /// The hash is built from the same four settings that the equality operator compares.
        /// </summary>
        public override int GetHashCode()
        {
            return Internals.Functions.HashCodeHelper.Default
                .GenerateRecursive(Members, BindingAttr, IgnoreElements, MaxDepth);
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// With the default arguments, a definition includes fields and properties, uses
    /// BindingFlags.Default, ignores no elements and has no depth limit (uint.MaxValue).
    /// </summary>
    public class Definition : IExtendedDefinition<System.Type, BuildInfo>
    {
        public Definition(System.Type readValue = null, System.Type writeValue = null,
            bool isFunction = false,
            IncludeMembers members = IncludeMembers.Fields | IncludeMembers.Properties,
            BindingFlags bindingAttr = BindingFlags.Default,
            ICollection<string> ignoreElements = null,
            uint maxDepth = uint.MaxValue)
        {
            ReadValue = readValue;
            WriteValue = writeValue;
            IsFunction = isFunction;
            Info = new BuildInfo(members, bindingAttr, ignoreElements, maxDepth);
        }

        public Definition(BuildInfo info,
            System.Type readValue = null, System.Type writeValue = null,
            bool isFunction = false)
        {
            ReadValue = readValue;
            WriteValue = writeValue;
            IsFunction = isFunction;
            Info = info;
        }

        /// <summary>
        /// These read-only forwarders read from Info, so assigning a new Info changes what they
        /// return.
        /// </summary>
        [Obsolete("Property 'Members' is deprecated, use 'Info.Members' instead.")]
        public IncludeMembers Members => Info.Members;

        [Obsolete("Property 'BindingAttr' is deprecated, use 'Info.BindingAttr' instead.")]
        public BindingFlags BindingAttr => Info.BindingAttr;

        [Obsolete("Property 'IgnoreElements' is deprecated, use 'Info.IgnoreElements' instead.")]
        public ICollection<string> IgnoreElements => Info.IgnoreElements;

        [Obsolete("Property 'MaxDepth' is deprecated, use 'Info.MaxDepth' instead.")]
        public uint MaxDepth => Info.MaxDepth;

        /// <summary>
        /// Because error is true, any code that touches this property fails to compile.
        /// </summary>
        [Obsolete("Property 'ThrowException' has been removed.", error: true)]
        public bool ThrowException { get; set; }

        public System.Type ReadValue { get; set; }

        public System.Type WriteValue { get; set; }

        public bool IsFunction { get; set; }

        public BuildInfo Info { get; set; }

        /// <summary>
        /// ReferenceEquals makes two nulls equal. The static object.Equals returns false for a null
        /// argument without calling the overridden Equals, so the null checks do not re-enter this
        /// operator.
        /// </summary>
        public static bool operator ==(Definition current, Definition other)
        {
            if (ReferenceEquals(current, other))
            {
                return true;
            }

            return !Equals(current, null)
                   && !Equals(other, null)
                   && current.IsFunction == other.IsFunction
                   && current.Info == other.Info
                   && current.ReadValue == other.ReadValue
                   && current.WriteValue == other.WriteValue;
        }

        public static bool operator !=(Definition current, Definition other) => !(current == other);

        public override bool Equals(object obj)
        {
            return obj is Definition other && this == other;
        }

        /// <summary>
        /// The four settings are passed twice, once through the forwarding properties and again
        /// inside Info. Every input here is also compared by the equality operator, so equal
        /// definitions get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Internals.Functions.HashCodeHelper.Default
                .GenerateRecursive(Members, BindingAttr, IgnoreElements, MaxDepth, ReadValue, WriteValue, IsFunction, Info);
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    /// <summary>
    /// Include is true only when the value is built through the constructor. A
    /// default(SchemaKey&lt;T&gt;) has Include false.
    /// </summary>
    public struct SchemaKey<T>
    {
        public T Value { get; }

        internal bool Include { get; }

        public SchemaKey(T value)
        {
            Value = value;
            Include = true;
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Adds a Name to a Definition. Name takes part in Symbol equality but not in the hash.
    /// </summary>
    public class Symbol : Definition, ISymbol<System.Type>
    {
        public Symbol(string name, System.Type readValue = null, System.Type writeValue = null,
            bool isFunction = false,
            IncludeMembers members = IncludeMembers.Fields | IncludeMembers.Properties,
            BindingFlags bindingAttr = BindingFlags.Default,
            ICollection<string> ignoreElements = null,
            uint maxDepth = uint.MaxValue)
            : base(readValue, writeValue, isFunction, members, bindingAttr, ignoreElements, maxDepth)
        {
            Name = name;
        }

        public Symbol(string name, BuildInfo info,
            System.Type readValue = null, System.Type writeValue = null,
            bool isFunction = false)
            : base(info, readValue, writeValue, isFunction)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// The same checks as Definition, plus an ordinal, case-sensitive comparison of Name.
        /// </summary>
        public static bool operator ==(Symbol current, Symbol other)
        {
            if (ReferenceEquals(current, other))
            {
                return true;
            }

            return !Equals(current, null)
                   && !Equals(other, null)
                   && current.IsFunction == other.IsFunction
                   && string.Equals(current.Name, other.Name)
                   && current.Info == other.Info
                   && current.ReadValue == other.ReadValue
                   && current.WriteValue == other.WriteValue;
        }

        public static bool operator !=(Symbol current, Symbol other) => !(current == other);

        /// <summary>
        /// When obj is not a Symbol, the check falls back to Definition equality and the name is
        /// ignored. A Symbol therefore equals a plain Definition with the same settings and types.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Symbol symbol ? this == symbol : base.Equals(obj);
        }

        /// <summary>
        /// Name is left out of the hash, which keeps the hash consistent with the case above where
        /// a Symbol equals a nameless Definition. Symbols that differ only by name share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;

    /// <summary>
    /// Path stays null except when it is set by the internal constructor or by Resolve.
    /// </summary>
    public class TcHmiResolutionException : Exception
    {
        public TcHmiResolutionException()
        {
            Path = null;
        }

        public TcHmiResolutionException(string message) : base(message)
        {
            Path = null;
        }

        public TcHmiResolutionException(Exception innerException)
            : base(s_exceptionMessageDefault, innerException)
        {
            Path = null;
        }

        public TcHmiResolutionException(string message, Exception innerException)
            : base(message, innerException)
        {
            Path = null;
        }

        protected TcHmiResolutionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            Path = null;
        }

        /// <summary>
        /// A null or empty message is replaced by the default text, so Message is never blank for
        /// exceptions created here.
        /// </summary>
        internal TcHmiResolutionException(string path, string message, Exception innerException = null)
            : base(
                String.IsNullOrEmpty(message)
                    ? s_exceptionMessageDefault
                    : message,
                innerException)
        {
            Path = path;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string s_exceptionMessageDefault
            = $"Exception of type '{typeof(TcHmiResolutionException).FullName}' was thrown.";

        /// <summary>
        /// The setter is internal, so only this assembly can attach a path.
        /// </summary>
        public string Path
        {
            get;
            internal set;
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A subclass supplies only the single-step lookup. Resolve handles splitting the path, the
    /// null checks and the recursion.
    /// </summary>
    public abstract class TcHmiResolver<T>
    {
        protected TcHmiResolver()
        {
        }

        protected abstract T GetObjectByName(T obj, string name);

        public T Resolve(T obj, string path)
        {
            // An empty path ends the recursion and returns the current object as it is, even if it
            // is null.
            if (String.IsNullOrEmpty(path))
            {
                return obj;
            }

            // A null object with path left to walk fails here. The NullReferenceException is
            // wrapped so callers still see the remaining path.
            if (ReferenceEquals(null, obj))
            {
                throw new TcHmiResolutionException(path, null, new NullReferenceException("Object reference not set to an instance of an object."));
            }

            // Item1 is the first segment and Item2 is the rest of the path, which may be empty and
            // then ends the recursion.
            var split = TcHmiSerializationHelper.SplitPath(path);
            T next;

            try
            {
                next = GetObjectByName(obj, split.Item1);
            }
            catch (TcHmiResolutionException exception)
            {
                // Path is set to the path given at this level, which is the remaining suffix, not
                // the caller's full path. The recursive call below sits outside the try, so outer
                // levels do not overwrite it. Using throw; keeps the original stack trace, and
                // other exception types pass through unchanged.
                exception.Path = path;
                throw;
            }

            return Resolve(next, split.Item2);
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Each static member only forwards to the matching TcHmiUniversalResolver method.
    /// </summary>
    [Obsolete("TcHmiResolver is deprecated. If you want to resolve instances of type " +
              "'object', 'System.Type' or 'TcHmiSrv.Value', " +
              "use the TcHmiUniversalResolver class instead. " +
              "If you want to implement a resolver for a custom type, " +
              "use the generic TcHmiResolver class instead.")]
    public class TcHmiResolver
    {
        [Obsolete("TcHmiResolver.ResolveObject is deprecated. Use TcHmiUniversalResolver.ResolveObject instead.")]
        public static object ResolveObject(object obj, string path)
        {
            return TcHmiUniversalResolver.ResolveObject(obj, path);
        }

        [Obsolete("TcHmiResolver.ResolveType is deprecated. Use TcHmiUniversalResolver.ResolveType instead.")]
        public static System.Type ResolveType(System.Type type, string path)
        {
            return TcHmiUniversalResolver.ResolveType(type, path);
        }

        [Obsolete("TcHmiResolver.ResolveValue is deprecated. Use TcHmiUniversalResolver.ResolveValue instead.")]
        public static Value ResolveValue(Value value, string path)
        {
            return TcHmiUniversalResolver.ResolveValue(value, path);
        }
    }
}

namespace TcHmiSrv.DynamicSymbols
{
    using System;

    internal class NextDefinitionEventArgs<TType> : EventArgs
    {
        public NextDefinitionEventArgs(IDefinition<TType> definition)
        {
            // A null definition is rejected at construction, so handlers can read Definition
            // without checking for null.
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        public IDefinition<TType> Definition { get; }
    }

    internal class DefinitionNameEventArgs : EventArgs
    {
        public DefinitionNameEventArgs(string name)
        {
            // An empty name is also rejected, with an ArgumentNullException rather than an
            // ArgumentException.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
        }

        public string Name { get; }
    }

    internal class FullDefinitionEventArgs : DefinitionNameEventArgs
    {
        /// <summary>
        /// Requires a non-empty name from the base constructor and a non-null definition Value.
        /// </summary>
        public FullDefinitionEventArgs(string name, Value definition)
            : base(name)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        public Value Definition { get; }
    }
}
