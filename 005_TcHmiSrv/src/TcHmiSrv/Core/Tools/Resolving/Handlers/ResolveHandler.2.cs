using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.Resolving.Resolvers;
using Newtonsoft.Json;
using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiSrv.Core.Tools.Resolving.Handlers
{
    /// <summary>
    /// Handles resolving of objects.
    /// </summary>
    public class ResolveHandler : ResolveHandler<Object>
    {
        #region Fields

        /// <summary>
        /// Gets the default converter that returns the passed value unchanged.
        /// </summary>
        public static Converter DefaultConverter
        {
            get;
        } = new Converter(DefaultConvert);

        /// <summary>
        /// Gets the default object resolver.
        /// </summary>
        public static ResolveHandler DefaultHandler
        {
            get;
        } = new ResolveHandler(ValueResolver.DefaultResolver, ObjectResolver.DefaultResolver);

        /// <summary>
        /// Gets the value converter.
        /// </summary>
        public static Converter ValueConverter
        {
            get;
        } = new Converter(ValueConvert);

        /// <summary>
        /// Gets the JSON deserializer converter.
        /// </summary>
        public static Converter JsonConverter
        {
            get;
        } = new Converter(JsonConvert);

        /// <summary>
        /// Gets the JSON deserializer then value converter
        /// </summary>
        public static Converter ValueJsonConverter
        {
            get;
        } = new Converter(ValueJsonConvert);

        /// <summary>
        /// Gets the value then JSON deserializer
        /// </summary>
        public static Converter JsonValueConverter
        {
            get;
        } = new Converter(JsonValueConvert);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_listType = typeof(IList<Value>);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_enumerableType = typeof(IEnumerable<Value>);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_dictionaryType = typeof(IDictionary<String, Value>);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_alarmType = typeof(Alarm);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_eventType = typeof(Event);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_messageType = typeof(Message);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_byteArrayType = typeof(Byte[]);

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveHandler" /> class.
        /// </summary>
        /// <param name="resolvers">Required resolvers.</param>
        /// <exception cref="ArgumentNullException"><paramref name="resolvers" /> is <c>null</c>.</exception>
        public ResolveHandler(IEnumerable<Resolver> resolvers)
        {
            Resolvers = resolvers ?? throw new ArgumentNullException(nameof(resolvers));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResolveHandler" /> class.
        /// </summary>
        /// <param name="resolvers">Required resolvers.</param>
        /// <exception cref="ArgumentNullException"><paramref name="resolvers" /> is <c>null</c>.</exception>
        public ResolveHandler(params Resolver[] resolvers)
            : this((IEnumerable<Resolver>)resolvers)
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the resolvers.
        /// </summary>
        public IEnumerable<Resolver> Resolvers
        {
            get;
        }

        #endregion // Properties

        #region Methods

        private static Object DefaultConvert(Object value, Type conversionType)
        {
            return value;
        }

        private static Object ValueConvert(Object value, Type conversionType)
        {
            if (conversionType == null)
            {
                throw new ArgumentNullException(nameof(conversionType));
            }

            // Stays null when value is null, so the error message below can report 'null' instead
            // of a type name.
            Type valueType = null;

            if (value == null)
            {
                // A null value converts to null for any reference or nullable-free reference
                // target; for value types it falls through and only succeeds when the target is
                // Value.
                if (!conversionType.IsValueType)
                {
                    return null;
                }
            }
            else
            {
                valueType = value.GetType();

                // Exact type match returns the same instance, so a Value passed in for a Value
                // target is returned unchanged rather than rewrapped.
                if (conversionType == valueType)
                {
                    return value;
                }
            }

            // Past this point the only supported target is Value; any other mismatched target type
            // is rejected here.
            if (conversionType != typeof(Value))
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Cannot convert {0} to an instance of type '{1}'.", (valueType == null) ? "'null'" : String.Format(CultureInfo.CurrentCulture, "an instance of type '{0}'", valueType), conversionType), nameof(conversionType));
            }

            // A null input with a Value target yields an empty Value rather than null.
            if (valueType == null)
            {
                return new Value();
            }

            // Exact type checks are used for the primitives, so a boxed enum or subclass does not
            // match these branches and falls through to the interface checks or the final
            // exception.
            if (valueType == typeof(Boolean))
            {
                return new Value((Boolean)value);
            }

            if (valueType == typeof(Byte))
            {
                return new Value((Byte)value);
            }

            if (valueType == typeof(SByte))
            {
                return new Value((SByte)value);
            }

            if (valueType == typeof(Char))
            {
                return new Value((Char)value);
            }

            if (valueType == typeof(Decimal))
            {
                return new Value((Decimal)value);
            }

            if (valueType == typeof(Int16))
            {
                return new Value((Int16)value);
            }

            if (valueType == typeof(UInt16))
            {
                return new Value((UInt16)value);
            }

            if (valueType == typeof(Int32))
            {
                return new Value((Int32)value);
            }

            if (valueType == typeof(UInt32))
            {
                return new Value((UInt32)value);
            }

            if (valueType == typeof(Int64))
            {
                return new Value((Int64)value);
            }

            if (valueType == typeof(UInt64))
            {
                return new Value((UInt64)value);
            }

            if (valueType == typeof(Single))
            {
                return new Value((Single)value);
            }

            if (valueType == typeof(Double))
            {
                return new Value((Double)value);
            }

            if (valueType == typeof(String))
            {
                return new Value((String)value);
            }

            if (valueType == typeof(Access))
            {
                return new Value((Access)value);
            }

            if (valueType == typeof(Severity))
            {
                return new Value((Severity)value);
            }

            if (valueType == typeof(DateTime))
            {
                return new Value((DateTime)value);
            }

            if (valueType == typeof(TimeSpan))
            {
                return new Value((TimeSpan)value);
            }

            // IList<Value> is tested before IEnumerable<Value> because every list is also an
            // enumerable; swapping the order would route lists to the enumerable constructor.
            if (s_listType.IsAssignableFrom(valueType))
            {
                return new Value((IList<Value>)value);
            }

            if (s_enumerableType.IsAssignableFrom(valueType))
            {
                return new Value((IEnumerable<Value>)value);
            }

            if (s_dictionaryType.IsAssignableFrom(valueType))
            {
                return new Value((IDictionary<String, Value>)value);
            }

            if (s_alarmType.IsAssignableFrom(valueType))
            {
                return new Value((Alarm)value);
            }

            if (s_eventType.IsAssignableFrom(valueType))
            {
                return new Value((Event)value);
            }

            if (s_messageType.IsAssignableFrom(valueType))
            {
                return new Value((Message)value);
            }

            // Byte[] is not an IEnumerable<Value>, so it reaches this branch even though the
            // collection checks come first.
            if (s_byteArrayType.IsAssignableFrom(valueType))
            {
                return new Value((Byte[])value);
            }

            // Reached for any type without a matching Value constructor, for example a List<Int32>
            // or a custom class.
            throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Cannot convert an instance of type '{0}' to an instance of type '{1}'.", valueType, conversionType), nameof(value));
        }

        private static Object JsonConvert(Object value, Type conversionType)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // The value is turned into text with ToString before parsing, so it must render as
            // JSON text; a non-string object only works if its ToString yields valid JSON.
            return Newtonsoft.Json.JsonConvert.DeserializeObject(value.ToString(), conversionType);
        }

        private static Object ValueJsonConvert(Object value, Type conversionType)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Throws InvalidCastException when the value is not a Value; the JSON of the server
            // value is then deserialized into the requested type.
            Value val = (Value)value;

            return Newtonsoft.Json.JsonConvert.DeserializeObject(val.ToJson(), conversionType);
        }

        private static Object JsonValueConvert(Object value, Type conversionType)
        {
            if (conversionType == null)
            {
                throw new ArgumentNullException(nameof(conversionType));
            }

            if (conversionType != typeof(Value))
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Cannot convert {0} to an instance of type '{1}'.", (value == null) ? "'null'" : String.Format(CultureInfo.CurrentCulture, "an instance of type '{0}'", value.GetType()), conversionType), nameof(conversionType));
            }

            // Round-trips through JSON text: the object is serialized by Newtonsoft and the
            // resulting text is parsed back into a Value, so only members Newtonsoft serializes
            // survive.
            return Newtonsoft.Json.JsonConvert.SerializeObject(value).FromJson();
        }

        /// <summary>
        /// Finds the first suitable reader for type <paramref name="type"/>.
        /// </summary>
        /// <remarks>
        /// If this function returns <c>null</c>, you are most likely trying to access an extended or default
        /// property of the reference <c>{current}</c>. To be able to access such properties, implement a
        /// corresponding <see cref="Resolver" /> for type <see cref="Value" /> or set it up in the constructor of
        /// this object resolver.
        /// </remarks>
        /// <param name="type">Reference type.</param>
        /// <returns>Suitable reader or <c>null</c> if no reader is available.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type" /> is <c>null</c>.</exception>
        protected virtual Resolver FindReader(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Resolvers are tried in enumeration order and the first one that can read the type
            // wins, so more specific resolvers must come before general ones.
            foreach (Resolver resolver in Resolvers)
            {
                if (resolver.CanRead && resolver.CanResolve(type))
                {
                    return resolver;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first suitable writer for type <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Reference type.</param>
        /// <returns>Suitable writer or <c>null</c> if no writer is available.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="type" /> is <c>null</c>.</exception>
        protected virtual Resolver FindWriter(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Same first-match rule as FindReader, but filtered on CanWrite, so a type may have
            // different resolvers for reading and writing.
            foreach (Resolver resolver in Resolvers)
            {
                if (resolver.CanWrite && resolver.CanResolve(type))
                {
                    return resolver;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the elements queue containing the elements' paths of the object path.
        /// </summary>
        /// <param name="path">The object path.</param>
        /// <returns>A queue with the elements of the path.</returns>
        public static Queue<String> CreateQueue(String path)
        {
            // Empty segments are dropped, so consecutive separators do not produce empty element
            // names; an empty path gives an empty queue.
            return new Queue<String>(TcHmiApplication.SplitSymbolPath(path, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Reads the value corresponding to the given element in the <paramref name="current" /> object. 
        /// </summary>
        /// <param name="current">Object from which we recover the property corresponding to the <paramref name="element" />. </param>
        /// <param name="element">Object's element extracted from the path.</param>
        /// <returns>An object corresponding to the value of the first found object's property.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="current" /> is <c>null</c>.</exception>
        protected override Object ReadElement(Object current, String element)
        {
            if (current == null)
            {
               throw new ArgumentNullException(nameof(current));
            }

            Type type = current.GetType();
            
            // No matching reader is an error here rather than a null result, so a path cannot
            // silently stop at an unsupported type.
            Resolver reader = FindReader(type) ?? 
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Cannot find a reader for type '{0}'.", type));
            
            return reader.ReadElement(current, element);
        }

        /// <summary>
        /// Writes a <paramref name="value" /> to the property corresponding to the given <paramref name="element" /> in the 
        /// object <paramref name="current" />. 
        /// </summary>
        /// <param name="current">Object from which we recover the property corresponding to the <paramref name="element" />. </param>
        /// <param name="element">The object element extracted from the path.</param>
        /// <param name="value">The Value that will be assigned to the property.</param>
        /// <param name="converter">The converter.</param>
        /// <returns>A new object if the <paramref name="current" /> reference is immutable or the current object if it is mutable. </returns>
        /// <exception cref="ArgumentNullException"><paramref name="current" /> is <c>null</c>.</exception>
        protected override Object WriteElement(Object current, String element, Object value, Converter converter)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            Type type = current.GetType();

            Resolver writer = FindWriter(type) ??
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Cannot find a writer for type '{0}'.", type));

            // The writer's return value is passed back unchanged; per the documented contract it
            // is a new object for immutable targets and the same object for mutable ones.
            return writer.WriteElement(current, element, value, converter);
        }

        /// <summary>
        /// Writes the given <paramref name="value" /> on the property corresponding to the first 
        /// element in <paramref name="elements" /> of <paramref name="current" />.
        /// </summary>
        /// <typeparam name="TResult">The type of the object.</typeparam>
        /// <param name="current">The object on which we recover the first element corresponding to the given <paramref name="value" />.</param>
        /// <param name="elements">Queue containing the element's path to the final field.</param>
        /// <param name="value">The value that will be set in the last <paramref name="elements"/> element.</param>
        /// <param name="converter">The converter.</param>
        /// <param name="throwOnError">If set to <c>true</c> throws an exception if something goes wrong.</param>
        /// <returns>
        /// An object if the <paramref name="current" /> reference is immutable; <c>null</c> otherwise.
        /// </returns>
        public Object WriteElementsGeneric<TResult>(ref TResult current, Queue<String> elements, Object value, Converter converter, Boolean throwOnError)
        {
            // Boxes current into an Object local so the non-generic WriteElements can replace it
            // by ref; value-type TResult values are boxed here.
            Object copy = current;

            Object result = WriteElements(ref copy, elements, value, converter, throwOnError);

            // Only assigns back when WriteElements replaced the reference, which happens when an
            // immutable object was rebuilt; the cast can throw if the new object is not a TResult.
            if (!ReferenceEquals(copy, current))
            {
                current = (TResult)copy;
            }

            return result;
        }

        #endregion // Methods
    }
}
