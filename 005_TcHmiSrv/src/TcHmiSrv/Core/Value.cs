using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Xml;
using TcHmiSrv.Core.Duplication;
using TcHmiSrv.Core.Duplication.Extensions;
using Internals.Conversions;
using Internals.Functions;
using TcHmiSrv.Core.Substitution;
using TcHmiSrv.Core.Tools.Queries;
using TcHmiSrv.Core.Validators;

namespace TcHmiSrv.Core
{
#pragma warning disable SA1402 // FileMayOnlyContainASingleClass
#pragma warning disable SA1204 // StaticElementsMustAppearBeforeInstanceElements
    /// <summary>
    /// Represents a HMI value.
    /// </summary>
    [DebuggerTypeProxy(typeof(Value.ValueDebugView))]
    public partial class Value : IComparable<Value>, ICopyable<Value>, IDeepCopyable<Value>, IShallowCopyable<Value>, IEquatable<Value>, IComparable<bool>, IComparable<byte>, IComparable<sbyte>, IComparable<char>, IComparable<decimal>, IComparable<short>, IComparable<ushort>, IComparable<int>, IComparable<uint>, IComparable<long>, IComparable<ulong>, IComparable<float>, IComparable<double>, IComparable<string>, IComparable<Access>, IComparable<Alarm>, IComparable<byte[]>, IComparable<Event>, IComparable<Message>, IComparable<Severity>, IComparable<DateTime>, IComparable<TimeSpan>, IEquatable<bool>, IEquatable<byte>, IEquatable<sbyte>, IEquatable<char>, IEquatable<decimal>, IEquatable<short>, IEquatable<ushort>, IEquatable<int>, IEquatable<uint>, IEquatable<long>, IEquatable<ulong>, IEquatable<float>, IEquatable<double>, IEquatable<string>, IEquatable<Access>, IEquatable<Alarm>, IEquatable<byte[]>, IEquatable<Event>, IEquatable<Message>, IEquatable<Severity>, IEquatable<DateTime>, IEquatable<TimeSpan>, IExchangeable<Value>, ICollection, IEnumerable, IConvertible, IDictionary, IDictionary<string, Value>, ICollection<KeyValuePair<string, Value>>, IEnumerable<KeyValuePair<string, Value>>, IList<Value>, ICollection<Value>, IEnumerable<Value>, IReadOnlyCollection<Value>, IReadOnlyDictionary<string, Value>, IReadOnlyCollection<KeyValuePair<string, Value>>
    {
        /// <summary>The number of elements of an empty collection. This field is constant.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int CollectionEmpty = 0;

        /// <summary>
        /// Together with _value this is the whole state. The type tag decides how _value is read:
        /// boxed Int64 ticks for DateTime and TimeSpan, a byte array for Binary, an
        /// IList&lt;Value&gt; or Value[] for Vector, and an IDictionary&lt;String, Value&gt; for
        /// Map and Struct.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ValueType _type;
        /// <summary>
        /// Holds the payload in the shape that _type implies. The getters check _type before they
        /// cast, so a payload that does not match its tag is read as the type's default rather than
        /// cast.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Object _value;

        /// <summary>A nonexistent single item. This field is constant.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int ItemNotFound = -1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IEqualityComparer<Value> s_defaultEqualityComparer = ValueEqualityComparer.Default;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<Value> s_defaultComparer = ValueComparer.Default;

        /// <summary>
        /// Compares this value and another value to determine the relative order in a collection.
        /// </summary>
        /// <param name="other">An HMI value to compare.</param>
        /// <returns>
        /// A zero if the values are equal.
        /// A negative value if this value precedes the other value.
        /// A positive value if this value follows the other value.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        public int CompareTo([DisallowNull] Value other)
        {
            // A null argument is rejected here even though the shared comparer itself is given
            // null by the ordering operators.
            other.ThrowIfNull(nameof(other));
            return s_defaultComparer.Compare(this, other);
        }

        /// <summary>
        /// Creates a deep copy of this value.
        /// </summary>
        /// <returns>An object that is a copy of the value instance.</returns>
        /// <remarks>
        /// The new object is independent of the original. A deep copy copies all child values when copying
        /// collection values and the whole object graph. A deep copy cannot contain references back to
        /// the parent object. Deep copying has the same behavior as serialization, but it is more efficient.
        /// Circular references do not result in an infinite loop.
        /// </remarks>
        public Value DeepCopy()
        {
            Object copiedObject = null;

            // A null payload, as held by a Null value or a collection-less instance, is carried
            // over as null with the same type tag.
            if (!(_value is null))
            {
                switch (_value)
                {
                    // Payloads that know how to deep-copy themselves are checked first, so they
                    // win over the string, array and collection branches below.
                    case IDeepCopyable<Object> deepCopyable:
                        copiedObject = deepCopyable.DeepCopy();
                        break;
                    case string text:
                        // String.Copy yields a distinct string instance. Strings are immutable, so
                        // this only matters to code comparing references.
                        copiedObject = String.Copy(text);
                        break;
                    case Byte[] value:
                        // The byte array is cloned element by element, so later writes to the
                        // original array do not reach the copy.
                        copiedObject = new Byte[value.Length];
                        Array.Copy(value, (Byte[])copiedObject, value.Length);
                        break;
                    // A vector, whether List<Value> or Value[], becomes a new List<Value> in the
                    // copy. A copied array therefore is no longer IsArray, and its Capacity
                    // becomes usable.
                    case ICollection<Value> collection:
                        copiedObject = new List<Value>(collection.Count);
                        collection.DeepCopy((ICollection<Value>)copiedObject);
                        break;
                    // A Map or Struct dictionary is rebuilt as a plain Dictionary, and each child
                    // is deep-copied by the extension method.
                    case IDictionary<String, Value> dictionary:
                        copiedObject = new Dictionary<String, Value>(dictionary.Count);
                        dictionary.DeepCopy((IDictionary<String, Value>)copiedObject);
                        break;
                    default:
                        // Remaining payloads are boxed numbers and other values that are copied by
                        // reference. Boxed primitives are immutable, so sharing them is harmless.
                        copiedObject = _value;
                        break;
                }
            }

            // The type tag is copied as is, so a Struct stays a Struct and a Map stays a Map.
            return new Value(_type, copiedObject);
        }

        /// <summary>
        /// Creates a shallow copy of this value.
        /// </summary>
        /// <returns>An object that is a copy of the value instance.</returns>
        /// <remarks>
        /// The new object is independent of the original. A shallow copy copies the container object
        /// without copying the child values contained by the collection. A shallow copy does not follow
        /// references and can contain references back to the parent object.
        /// </remarks>
        public Value ShallowCopy()
        {
            // MemberwiseClone copies only the two fields. A vector or dictionary payload is then
            // shared, so adding to one instance changes the other.
            return MemberwiseClone() as Value;
        }

        /// <summary>
        /// Determines whether this value equals another value.
        /// </summary>
        /// <param name="other">An HMI value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// <para>The objects are equal if both objects are null or have the same type and value.</para>
        /// <para>Two collection value objects are equal if the collections have the same type,
        /// number of elements and value for each element.</para>
        /// </returns>
        public bool Equals(Value other)
        {
            // Equality goes through the shared comparer. Null handling and element-wise collection
            // comparison live there, not in this class.
            return this == other;
        }

        /// <inheritdoc/>
        public override bool Equals(Object obj)
        {
            // Any object that is not a Value, including a boxed int, compares unequal here. The
            // typed Equals overloads below convert the argument first.
            return Equals(obj as Value);
        }

        /// <inheritdoc/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal virtual bool ContainsJsonCore => false;

        /// <inheritdoc/>
        void IExchangeable<Value>.Exchange([DisallowNull] Value other)
        {
            // The other instance's payload is adopted by reference, not copied, so both instances
            // then share any collection. ModifyValue is used so that overrides see the change.
            ModifyValue(other._type, other._value);
        }

        /// <summary>Gets a value that indicates whether this instance is in an unfilled state.</summary>
        /// <value><c>true</c> if this instance is in an unfilled state; otherwise, <c>false</c>.</value>
        public bool IsEmpty => IsNull || ((IsVector || IsMapOrStruct) && CountCore == 0);

        /// <summary>Gets or sets the value type.</summary>
        /// <value>The value type.</value>
        public ValueType Type
        {
            get => _type;
            // Setting Type converts the payload with throwOnError true, so an unconvertible value
            // throws instead of being reset.
            set => ChangeType(value);
        }

        /// <summary>
        /// Gets a value indicating whether this HMI value is null.
        /// </summary>
        /// <value><c>true</c> if this value represents a <c>null</c> reference, that is,
        /// it was constructed with the default constructor;
        /// otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNull => _type == ValueType.Null;

        /// <summary>
        /// Gets a value indicating whether this HMI value represents a number.
        /// </summary>
        /// <value><c>true</c> if this value type is <see cref="ValueType.Int32"/>, <see cref="ValueType.Double"/>,
        /// <see cref="ValueType.Int64"/>, <see cref="ValueType.UInt64"/> or <see cref="ValueType.UInt32"/>;
        /// otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNumber => _type == ValueType.Int32 || _type == ValueType.Double || _type == ValueType.Int64 || _type == ValueType.UInt64 || _type == ValueType.UInt32;

        /// <summary>
        /// Gets a value indicating whether this HMI value is a collection of values.
        /// </summary>
        /// <value><c>true</c> if this value type is <see cref="ValueType.Vector"/>; otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsVector => _type == ValueType.Vector;

        /// <summary>
        /// Gets a value indicating whether this HMI value is a collection of key/value pairs.
        /// </summary>
        /// <value><c>true</c> if this value type is <see cref="ValueType.Map"/> or <see cref="ValueType.Struct"/>;
        /// otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsMapOrStruct => _type == ValueType.Map || _type == ValueType.Struct;

        /// <summary>
        /// Gets a value indicating whether this HMI value is a primitive array of values.
        /// </summary>
        /// <value><c>true</c> if all elements of the collection are instances of <see cref="Value"/>;
        /// otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsArray => _value is Value[];

        /// <summary>
        /// Gets the number of elements contained in the array.
        /// </summary>
        /// <value>The number of elements that exist in this token, or 0 if they do not.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Int32 Length
        {
            get
            {
                // A Value[] reports its array length. Every other payload falls back to the
                // collection count, which is 0 for scalars.
                return _value switch
                {
                    Value[] array => array.Length,
                    _ => CountCore,
                };
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the array.
        /// </summary>
        /// <value>The number of elements that exist in this token, or 0 if they do not.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Int64 LongLength
        {
            get
            {
                return _value switch
                {
                    Value[] array => array.Length,
                    _ => CountCore,
                };
            }
        }

        /// <summary>
        /// Gets or sets the number of values that a collection of values can contain.
        /// </summary>
        /// <value>The number of values that a collection of values can contain.</value>
        /// <exception cref="ArgumentOutOfRangeException">The value is less than zero.</exception>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Int32 Capacity
        {
            // Capacity only applies when the payload is a List<Value>. A Value[] vector or any
            // other type reads 0, and setting it is silently ignored.
            get => ConvertToList(false)?.Capacity ?? 0;
            set
            {
                var list = ConvertToList(false);

                if (list != null)
                {
                    // List<T>.Capacity throws ArgumentOutOfRangeException when set below the
                    // current Count, not just below zero.
                    list.Capacity = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this value contains a JSON object or property that
        /// is not supported under the HMI JSON hypermedia and HMI JSON manifest schemas.
        /// </summary>
        /// <value><c>true</c> if this instance contains a JSON object or property that is not supported
        /// under the HMI JSON hypermedia and manifest schemas; otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ContainsJson => ContainsJsonCore;

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a tuple of type and value.
        /// </summary>
        /// <param name="type">The type of HMI value.</param>
        /// <param name="value">The HMI value.</param>
        private Value(ValueType type, Object value)
        {
            // No check ties value to type here. Every caller must pass a payload whose shape
            // matches the tag.
            _type = type;
            _value = value;
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a tuple of type and value.
        /// </summary>
        /// <param name="tuple">A tuple of type and value.</param>
        private Value((ValueType type, Object value) tuple)
            : this(tuple.type, tuple.value)
        {
        }

        /// <summary>
        /// Initializes the instance as a <see cref="ValueType.Map" /> or <see cref="ValueType.Struct"/> type.
        /// </summary>
        /// <param name="dictionary">The dictionary containing a collection of key/value pairs.</param>
        /// <param name="additionalProperties">
        /// The value <c>true</c> if additional non-schema specified properties are allowed;
        /// otherwise, <c>false</c>.
        /// </param>
        internal Value(IDictionary<String, Value> dictionary, bool additionalProperties)
            : this((additionalProperties ? ValueType.Map : ValueType.Struct), dictionary)
        {
        }

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance with the type and payload of another
        /// value. A collection payload is shared, not copied.
        /// </summary>
        /// <param name="value">The value to copy.</param>
        public Value(Value value)
            : this(value.ThrowIfNull()._type, value._value)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Value"/>.
        /// </summary>
        public Value()
            : this(ValueType.Null, (Object)null)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Boolean value)
            : this(ValueType.Bool, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        [CLSCompliant(false)]
        public Value(Byte value)
            : this(Convert.ToInt32(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        [CLSCompliant(false)]
        public Value(SByte value)
            : this(Convert.ToInt32(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        [CLSCompliant(false)]
        public Value(Char value)
            : this(Convert.ToInt32(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Decimal value)
            : this(value.GetBytes())
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Int16 value)
            : this(Convert.ToInt32(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        [CLSCompliant(false)]
        public Value(UInt16 value)
            : this(Convert.ToInt32(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Int32 value)
            : this(ValueType.Int32, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(UInt32 value)
            : this(ValueType.UInt32, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Int64 value)
            : this(ValueType.Int64, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        [CLSCompliant(false)]
        public Value(UInt64 value)
            : this(ValueType.UInt64, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Single value)
            : this(Convert.ToDouble(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Double value)
            : this(ValueType.Double, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(String value)
            : this(ValueType.String, value ?? String.Empty)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Access value)
            : this(Convert.ToInt32(value, CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Alarm value)
            : this(ValueType.Alarm, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Intentionally we don't want a read-only collection because this would introduce the problem with a private array definition inside. Arrays are linear objects and support change.")]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public Value(Byte[] value)
            : this(ValueType.Binary, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Event value)
            : this(ValueType.Event, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Message value)
            : this(ValueType.Message, value)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(Severity value)
            : this(Convert.ToInt32(value, CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(DateTime value)
            : this(ValueType.DateTime, ToUniversalTicks(value))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="value">The HMI value.</param>
        public Value(TimeSpan value)
            : this(ValueType.TimeSpan, value.Ticks)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="list">The list containing a collection of values.</param>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only")]
        public Value(IList<Value> list)
            : this(ValueType.Vector, list)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="collection">The collection containing a collection of values.</param>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        public Value(IEnumerable<Value> collection)
            : this(new List<Value>(collection))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="array">The array containing a collection of values.</param>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only")]
        public Value(Value[] array)
            : this(ValueType.Vector, array ?? throw new ArgumentNullException(nameof(array)))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> instance given a value.
        /// </summary>
        /// <param name="dictionary">The dictionary containing a collection of key/value pairs.</param>
        public Value(IDictionary<String, Value> dictionary)
            : this(dictionary, false)
        {
        }

        #endregion

        #region Operators

        /// <summary>
        /// Compares two Value objects for equality.
        /// </summary>
        /// <param name="current">The left value.</param>
        /// <param name="other">The right value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// <para>The objects are equal if both objects are null or have the same type and value.</para>
        /// <para>Two collection value objects are equal if the collections have the same type,
        /// number of elements and value for each element.</para>
        /// </returns>
        public static bool operator ==(Value current, Value other)
        {
            // Both == and Equals delegate to the shared comparer. Changing equality there changes
            // all of them at once.
            return s_defaultEqualityComparer.Equals(current, other);
        }

        /// <summary>
        /// Compares two Value objects for inequality.
        /// </summary>
        /// <param name="current">The left value.</param>
        /// <param name="other">The right value.</param>
        /// <returns>
        /// <c>true</c> if the objects are not equal; otherwise, <c>false</c>.
        /// <para>The objects are equal if both objects are null or have the same type and value.</para>
        /// <para>Two collection value objects are equal if the collections have the same type,
        /// number of elements and value for each element.</para>
        /// </returns>
        public static bool operator !=(Value current, Value other)
        {
            // Inequality is defined as the negation of equality, so the two can never disagree.
            return !(current == other);
        }

        /// <summary>
        /// Determines whether a value precedes another value in a collection.
        /// </summary>
        /// <param name="current">The left value.</param>
        /// <param name="other">The right value.</param>
        /// <returns>
        /// <c>true</c> if the left value precedes the right value;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool operator <(Value current, Value other)
        {
            // Ordering operators accept null operands and leave them to the shared comparer. Only
            // CompareTo(Value) rejects a null argument up front.
            return s_defaultComparer.Compare(current, other) < 0;
        }

        /// <summary>
        /// Determines whether a value follows another value in a collection.
        /// </summary>
        /// <param name="current">The left value.</param>
        /// <param name="other">The right value.</param>
        /// <returns>
        /// <c>true</c> if the left value follows the right value;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool operator >(Value current, Value other)
        {
            return s_defaultComparer.Compare(current, other) > 0;
        }

        /// <summary>
        /// Determines whether a value precedes another value in a collection
        /// or both values are equal.
        /// </summary>
        /// <param name="current">The left value.</param>
        /// <param name="other">The right value.</param>
        /// <returns>
        /// <c>true</c> if the left value precedes the right value or both are equal;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool operator <=(Value current, Value other)
        {
            return s_defaultComparer.Compare(current, other) <= 0;
        }

        /// <summary>
        /// Determines whether a value follows another value in a collection
        /// or both values are equal.
        /// </summary>
        /// <param name="current">The left value.</param>
        /// <param name="other">The right value.</param>
        /// <returns>
        /// <c>true</c> if the left value follows the right value or both are equal;
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool operator >=(Value current, Value other)
        {
            return s_defaultComparer.Compare(current, other) >= 0;
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to a Decimal, or in case of <c>null</c> it returns zero.</returns>
        public static implicit operator Decimal(Value value)
        {
            // Reads the Binary form written by the decimal constructor. A null Value converts to
            // zero.
            return value?.GetDecimal() ?? Decimal.Zero;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to a <see cref="Value" />, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(decimal value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to a Nullable Byte[], or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Usage", "CA1062:Validate arguments of public methods")]
        public static implicit operator Byte[](Value value)
        {
            // Non-Binary values convert to an empty array, and only a null Value converts to null.
            return value?.GetBytes();
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to a <see cref="Value" />, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(byte[] value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a <see cref="DateTime" /> to Unix time ticks.
        /// The <see cref="DateTime" /> must be represented in the range of 1970-01-01T00:00:00Z to 2107-12-31T23:59:59Z.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to Unix time ticks.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para>The specified <see cref="DateTime" /> <paramref name="value" /> uses <see cref="DateTimeKind.Local" />.
        /// To specify the Local time zone use <see cref="DateTime.ToUniversalTime" /> for conversion.</para>
        /// <para>or</para>
        /// <para>The specified <see cref="DateTime" /> <paramref name="value" /> is beyond the range
        /// of 1970-01-01T00:00:00Z to 2107-12-31T23:59:59Z.</para>
        /// </exception>
        private static Int64 ToUniversalTicks(DateTime value)
        {
            // The range check runs before the ticks are read, so a rejected date never reaches
            // storage.
            return value.ValidateDateTime().Ticks;
        }

        #endregion

        /// <summary>
        /// Creates a tuple from the type and value of this instance.
        /// </summary>
        /// <returns>A <see cref="ValueTuple{ValueType, Object}" /> instance
        /// which consists of the value type and HMI value.</returns>
        private (ValueType type, Object value) CreateTuple()
        {
            return (_type, _value);
        }

        /// <summary>
        /// Converts the stored value to a class defined in <typeparamref name="T" />.
        /// The value is not compatible to the class, but must be reference type, or an exception will be thrown.
        /// </summary>
        /// <typeparam name="T">The class to which the value gets converted.</typeparam>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The class instance or a null reference on error.</returns>
        /// <exception cref="InvalidOperationException">If the conversion resulted in a null reference.</exception>
        private T ConvertToObject<T>(bool throwOnError) where T : class
        {
            // ReSharper disable covariant array conversion

            if (!throwOnError)
            {
                // Without throwOnError, a payload of another type yields null instead of an
                // exception.
                return _value as T;
            }

            // A direct cast throws InvalidCastException when the payload is of another type. A
            // null payload passes the cast and is caught by the check below.
            var result = (T)_value;

            if (result is null)
            {
                throw new InvalidOperationException("Value cannot be null.");
            }

            return result;

            // ReSharper restore covariant array conversion
        }

        /// <summary>
        /// Converts the stored value to a dictionary.
        /// </summary>
        /// <typeparam name="T">The type to which the value gets converted. This must be an
        /// interface or an abstract base class.</typeparam>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The dictionary instance or a null reference on error.</returns>
        /// <exception cref="InvalidOperationException">The value is not a dictionary.</exception>
        private T ConvertToDictionary<T>(bool throwOnError) where T : class
        {
            // With throwOnError, the type tag is checked before the payload, so a Vector never
            // reaches the cast even if it happened to hold a dictionary.
            if (throwOnError && (_type != ValueType.Map && _type != ValueType.Struct))
            {
                throw new InvalidOperationException("Value must be a collection of key/value pairs.");
            }

            // Without throwOnError, the tag is not checked, so a dictionary stored under Any is
            // still returned.
            return ConvertToObject<T>(throwOnError);
        }

        /// <summary>
        /// Converts the stored value to a dictionary.
        /// </summary>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The dictionary instance or a null reference on error.</returns>
        /// <exception cref="InvalidOperationException">The value is not a dictionary.</exception>
        private IDictionary<String, Value> ConvertToGenericDictionary(bool throwOnError = false)
        {
            return ConvertToDictionary<IDictionary<String, Value>>(throwOnError);
        }

        /// <summary>
        /// Converts the stored value to a dictionary.
        /// </summary>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The dictionary instance or a null reference on error.</returns>
        /// <exception cref="InvalidOperationException">The value is not a dictionary.</exception>
        private IDictionary ConvertToNonGenericDictionary(bool throwOnError = false)
        {
            return ConvertToDictionary<IDictionary>(throwOnError);
        }

        /// <summary>
        /// Converts the stored value to a <see cref="Value" />-based collection.
        /// </summary>
        /// <typeparam name="T">The type to which the value gets converted. This must be an
        /// interface or an abstract base class.</typeparam>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The collection instance or a null reference on error.</returns>
        private T ConvertToCollection<T>(bool throwOnError) where T : class
        {
            // Only the Vector tag passes when throwing is requested. A list stored under Any is
            // reachable only through the non-throwing path.
            if (throwOnError && _type != ValueType.Vector)
            {
                throw new InvalidOperationException("Value must be a collection of values.");
            }

            return ConvertToObject<T>(throwOnError);
        }

        /// <summary>
        /// Converts the stored value to a <see cref="Value" />-based enumerable.
        /// </summary>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The enumerable instance or a null reference on error.</returns>
        private IEnumerable<Value> ConvertToIEnumerable(bool throwOnError = false)
        {
            return ConvertToCollection<IEnumerable<Value>>(throwOnError);
        }

        /// <summary>
        /// Converts the stored value to a <see cref="Value" />-based list.
        /// </summary>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The collection instance or a null reference on error.</returns>
        [SuppressMessage("Usage", "CA1002:Do not expose generic lists")]
        private IList<Value> ConvertToIList(bool throwOnError = false)
        {
            return ConvertToCollection<IList<Value>>(throwOnError);
        }

        /// <summary>
        /// Converts the stored value to a <see cref="Value" />-based list.
        /// </summary>
        /// <param name="throwOnError">The value <c>true</c> to cause exception on error;
        /// otherwise, <c>false</c> to silently ignore exception errors.</param>
        /// <returns>The collection instance or a null reference on error.</returns>
        [SuppressMessage("Usage", "CA1002:Do not expose generic lists")]
        private List<Value> ConvertToList(bool throwOnError = false)
        {
            // A Value[] payload is not a List<Value>, so callers get null and treat such vectors
            // as having no list. This affects Capacity, AddRange and RemoveRange.
            return ConvertToCollection<List<Value>>(throwOnError);
        }

        /// <summary>
        /// Returns a non-generic enumerator that iterates through the dictionary items.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of key/value pairs.</exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "TcHmiSrv.Core.Value.ConvertToGenericDictionary(System.Boolean)", Justification = "The method ConvertToGenericDictionary(Boolean) throws the exception if throwOnError = true.")]
        private IEnumerator<KeyValuePair<string, Value>> GetGenericDictionaryEnumerator()
        {
            // With throwOnError true a non-dictionary throws before the enumerator is requested,
            // so the result is never null here.
            var enumerable = ConvertToGenericDictionary(throwOnError: true);

            // ReSharper disable once PossibleNullReferenceException
            return enumerable.GetEnumerator();
        }

        /// <summary>
        /// Returns a non-generic enumerator that iterates through the dictionary items.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of key/value pairs.</exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "TcHmiSrv.Core.Value.ConvertToNonGenericDictionary(System.Boolean)", Justification = "The method ConvertToNonGenericDictionary(Boolean) throws the exception if throwOnError = true.")]
        private IDictionaryEnumerator GetNonGenericDictionaryEnumerator()
        {
            var enumerable = ConvertToNonGenericDictionary(throwOnError: true);

            // ReSharper disable once PossibleNullReferenceException
            return enumerable.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of values.</exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "TcHmiSrv.Core.Value.ConvertToIEnumerable(System.Boolean)", Justification = "The method ConvertToIEnumerable(Boolean) throws the exception if throwOnError = true.")]
        private IEnumerator<Value> GetListEnumerator()
        {
            // With throwOnError true a non-vector throws, so the enumerator call below never sees
            // null.
            var enumerable = ConvertToIEnumerable(throwOnError: true);

            // ReSharper disable once PossibleNullReferenceException
            return enumerable.GetEnumerator();
        }

        #region Conversion

        /// <summary>
        /// Fills the object with a value. Does not do any prepared checks like <c>ChangeType()</c>.
        /// </summary>
        /// <param name="type">The type of HMI value.</param>
        /// <param name="value">The HMI value.</param>
        internal virtual void ModifyValue(ValueType type, Object value)
        {
            // Writes both fields without any conversion or validation. The caller must pass a
            // payload matching the type.
            _type = type;
            _value = value;
        }

        /// <summary>
        /// Changes the current <see cref="ValueType"/> to a new <see cref="ValueType"/>.
        /// </summary>
        /// <param name="type">Type to change to.</param>
        /// <param name="throwOnError">
        /// The value <c>true</c> to cause exceptions on error;
        /// otherwise, <c>false</c> to handle exception errors gracefully and to set the value
        /// to the default value of the requested type in the event of an error.
        /// </param>
        /// <exception cref="InvalidCastException">The value cannot be converted to the new implied type.</exception>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        internal virtual void ChangeType(ValueType type, bool throwOnError)
        {
            // The old type is captured before any conversion, because every inner switch branches
            // on it while _value is being replaced.
            var oldType = Type;

            // Changing to the same type is a no-op, so the payload is neither converted nor reset.
            if (type != oldType)
            {
                switch (type)
                {
                    // Null discards the payload outright, whatever it held.
                    case ValueType.Null:
                        _value = null;
                        break;
                    case ValueType.Bool:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Int32:
                                _value = Convert.ToBoolean(GetInt32());
                                break;
                            case ValueType.Double:
                                _value = Convert.ToBoolean(GetDouble());
                                break;
                            case ValueType.String:
                                try
                                {
                                    // Convert.ToBoolean on text accepts only "True" or "False",
                                    // with any casing and surrounding white space. Text such as
                                    // "1" raises FormatException and becomes false unless
                                    // throwOnError is set.
                                    _value = Convert.ToBoolean(GetString(), CultureInfo.InvariantCulture);
                                }
                                catch (FormatException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = false;
                                }
                                break;
                            case ValueType.Int64:
                                _value = Convert.ToBoolean(GetInt64());
                                break;
                            case ValueType.DateTime:
                                // A date counts as true unless it is exactly the Unix epoch, which
                                // is the default date used throughout this class.
                                _value = !DateTime.Equals(GetDateTime(), UnixTime.UnixEpoch);
                                break;
                            case ValueType.TimeSpan:
                                _value = !TimeSpan.Equals(GetTimeSpan(), TimeSpan.Zero);
                                break;
                            case ValueType.UInt64:
                                _value = Convert.ToBoolean(GetUInt64());
                                break;
                            case ValueType.UInt32:
                                _value = Convert.ToBoolean(GetUInt32());
                                break;
                            default:
                                _value = false;
                                break;
                        }

                        break;

                    case ValueType.Int32:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Bool:
                                _value = Convert.ToInt32(GetBool());
                                break;
                            case ValueType.Double:
                                try
                                {
                                    // Convert.ToInt32 rounds a double to the nearest even integer:
                                    // 2.5 becomes 2 and 3.5 becomes 4. Values outside the Int32
                                    // range raise OverflowException.
                                    _value = Convert.ToInt32(GetDouble());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0;
                                }
                                break;
                            case ValueType.String:
                                try
                                {
                                    _value = Convert.ToInt32(GetString(), CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0;
                                }
                                break;
                            case ValueType.Int64:
                            // DateTime and TimeSpan are narrowed from their raw tick counts, not
                            // from seconds. Any nonzero date tick count is far beyond Int32, so in
                            // practice it overflows to 0 or throws.
                            case ValueType.DateTime:
                            case ValueType.TimeSpan:
                                try
                                {
                                    _value = Convert.ToInt32(GetInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0;
                                }
                                break;
                            case ValueType.UInt64:
                                try
                                {
                                    _value = Convert.ToInt32(GetUInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0;
                                }
                                break;
                            case ValueType.UInt32:
                                try
                                {
                                    _value = Convert.ToInt32(GetUInt32());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0;
                                }
                                break;
                            default:
                                _value = 0;
                                break;
                        }

                        break;

                    case ValueType.Double:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Bool:
                                _value = Convert.ToDouble(GetBool());
                                break;
                            case ValueType.Int32:
                                _value = Convert.ToDouble(GetInt32());
                                break;
                            case ValueType.String:
                                try
                                {
                                    _value = Convert.ToDouble(GetString(), CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0.0;
                                }
                                break;
                            case ValueType.Int64:
                            case ValueType.DateTime:
                            case ValueType.TimeSpan:
                                // Dates and durations convert to their raw tick count as a double,
                                // for example one second becomes 10000000.0.
                                _value = Convert.ToDouble(GetInt64());
                                break;
                            case ValueType.UInt64:
                                _value = Convert.ToDouble(GetUInt64());
                                break;
                            case ValueType.UInt32:
                                _value = Convert.ToDouble(GetUInt32());
                                break;
                            default:
                                _value = (Double)0;
                                break;
                        }

                        break;

                    case ValueType.String:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Bool:
                                _value = Convert.ToString(GetBool(), CultureInfo.InvariantCulture);
                                break;
                            case ValueType.Int32:
                                _value = Convert.ToString(GetInt32(), CultureInfo.InvariantCulture);
                                break;
                            case ValueType.Double:
                                // The invariant culture keeps a dot as the decimal separator, for
                                // example 1.5 becomes "1.5" on every machine.
                                _value = Convert.ToString((Double)GetDouble(), CultureInfo.InvariantCulture);
                                break;
                            case ValueType.Binary:
                                var array = GetBytes();
                                // Binary is rendered as Base64, for example the bytes 1, 2, 3
                                // become "AQID".
                                _value = array == null ? String.Empty : Convert.ToBase64String(array);
                                break;
                            case ValueType.Int64:
                                _value = Convert.ToString(GetInt64(), CultureInfo.InvariantCulture);
                                break;
                            case ValueType.DateTime:
                                _value = Temporal.ToString(GetDateTime(), CultureInfo.InvariantCulture);
                                break;
                            case ValueType.TimeSpan:
                                // Durations use the XML duration format, for example 90 minutes
                                // becomes "PT1H30M". The TimeSpan branch of the reverse conversion
                                // parses the same format.
                                _value = XmlConvert.ToString(GetTimeSpan());
                                break;
                            case ValueType.UInt64:
                                _value = Convert.ToString(GetUInt64(), CultureInfo.InvariantCulture);
                                break;
                            case ValueType.UInt32:
                                _value = Convert.ToString(GetUInt32(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                _value = String.Empty;
                                break;
                        }

                        break;

                    case ValueType.Vector:
                        // A vector survives only when coming from Any with a list already stored.
                        // From every other type the payload is replaced by a new empty list, so
                        // the old data is dropped.
                        if (oldType != ValueType.Any || !(_value is IList<Value>))
                        {
                            _value = new List<Value>();
                        }
                        break;

                    case ValueType.Map:
                    case ValueType.Struct:
                        // Switching between Map and Struct keeps the dictionary, so only the
                        // schema flag changes. Coming from Any, a stored dictionary is also kept;
                        // any other source gets a new empty dictionary.
                        if (oldType != ValueType.Map && oldType != ValueType.Struct
                            && (oldType != ValueType.Any || !(_value is IDictionary<String, Value>)))
                        {
                            _value = new Dictionary<String, Value>();
                        }
                        break;

                    case ValueType.Binary:

                        // drop invalid data
                        switch (oldType)
                        {
                            // Only UInt64 maps to bytes directly: BitConverter yields 8 bytes in
                            // machine byte order. Every other source is read as Base64 text, and
                            // GetString returns an empty string for non-String types, so those end
                            // up as an empty array.
                            case ValueType.UInt64:
                                {
                                    _value = BitConverter.GetBytes(GetUInt64());
                                    break;
                                }

                            default:
                                {
                                    // Any other source type yields an empty string here, which
                                    // leads to an empty array.
                                    var value = GetString();

                                    if (String.IsNullOrEmpty(value))
                                    {
                                        // An empty string yields a shared empty array rather than
                                        // null, so GetBytes callers never see null.
                                        _value = Array.Empty<Byte>();
                                    }
                                    else
                                    {
                                        try
                                        {
                                            _value = Convert.FromBase64String(value);
                                        }
                                        catch (FormatException)
                                        {
                                            // Text that is not valid Base64 becomes an empty array
                                            // unless throwOnError is set.
                                            if (throwOnError)
                                            {
                                                throw;
                                            }

                                            _value = Array.Empty<Byte>();
                                        }
                                    }

                                    break;
                                }
                        }

                        break;

                    case ValueType.Int64:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Bool:
                                _value = Convert.ToInt64(GetBool());
                                break;
                            case ValueType.Int32:
                                _value = Convert.ToInt64(GetInt32());
                                break;
                            case ValueType.Double:
                                try
                                {
                                    _value = Convert.ToInt64(GetDouble());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0L;
                                }
                                break;
                            case ValueType.String:
                                try
                                {
                                    _value = Convert.ToInt64(GetString(), CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0L;
                                }
                                break;
                            case ValueType.DateTime:
                            case ValueType.TimeSpan:
                                // DateTime and TimeSpan already store Int64 ticks, so only the tag
                                // changes and the tick count is kept as is.
                                break;
                            case ValueType.UInt64:
                                try
                                {
                                    _value = Convert.ToInt64(GetUInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0L;
                                }
                                break;
                            case ValueType.UInt32:
                                _value = Convert.ToInt64(GetUInt32());
                                break;
                            default:
                                _value = 0L;
                                break;
                        }

                        break;

                    case ValueType.DateTime:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Int32:
                                try
                                {
                                    // An integer source is taken as a raw tick count and must pass
                                    // the same range check as stored dates. If it fails, the value
                                    // falls back to the epoch unless throwOnError is set.
                                    _value = Convert.ToInt64(GetInt32()).ValidateTicks();
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = UnixTime.UnixEpoch.Ticks;
                                }
                                break;
                            case ValueType.Double:
                                try
                                {
                                    _value = Convert.ToInt64(GetDouble()).ValidateTicks();
                                }
                                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = UnixTime.UnixEpoch.Ticks;
                                }
                                break;
                            case ValueType.String:
                                // AdjustToUniversal makes parsed text with an offset come out in
                                // UTC before the range check. Unparsable text silently becomes the
                                // epoch even when throwOnError is true.
                                if (DateTime.TryParse(GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var value))
                                {
                                    try
                                    {
                                        _value = ToUniversalTicks(value);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        if (throwOnError)
                                        {
                                            throw;
                                        }

                                        _value = UnixTime.UnixEpoch.Ticks;
                                    }
                                }
                                else
                                {
                                    _value = UnixTime.UnixEpoch.Ticks;
                                }
                                break;
                            case ValueType.Int64:
                            case ValueType.TimeSpan:
                                try
                                {
                                    // A duration's tick count is reinterpreted as a date tick
                                    // count and must pass the date range check.
                                    _value = GetInt64().ValidateTicks();
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = UnixTime.UnixEpoch.Ticks;
                                }
                                break;
                            case ValueType.UInt64:
                                try
                                {
                                    _value = Convert.ToInt64(GetUInt64()).ValidateTicks();
                                }
                                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = UnixTime.UnixEpoch.Ticks;
                                }
                                break;
                            case ValueType.UInt32:
                                try
                                {
                                    _value = Convert.ToInt64(GetUInt32()).ValidateTicks();
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = UnixTime.UnixEpoch.Ticks;
                                }

                                break;
                            default:
                                _value = UnixTime.UnixEpoch.Ticks;
                                break;
                        }

                        break;

                    case ValueType.TimeSpan:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Int32:
                                _value = Convert.ToInt64(GetInt32());
                                break;
                            case ValueType.Double:
                                try
                                {
                                    _value = Convert.ToInt64(GetDouble());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = TimeSpan.Zero.Ticks;
                                }
                                break;
                            case ValueType.String:
                                try
                                {
                                    // Only XML duration text such as "PT1H30M" is accepted. Other
                                    // text falls back to zero unless throwOnError is set.
                                    _value = XmlConvert.ToTimeSpan(GetString()).Ticks;
                                }
                                catch (FormatException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = TimeSpan.Zero.Ticks;
                                }
                                break;
                            case ValueType.Int64:
                            case ValueType.DateTime:
                                // Int64 and DateTime already hold Int64 ticks, so the stored
                                // number is reused unchanged as a tick count.
                                break;
                            case ValueType.UInt64:
                                try
                                {
                                    _value = Convert.ToInt64(GetUInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = TimeSpan.Zero.Ticks;
                                }
                                break;
                            case ValueType.UInt32:
                                _value = Convert.ToInt64(GetUInt32());
                                break;
                            default:
                                _value = TimeSpan.Zero.Ticks;
                                break;
                        }

                        break;

                    case ValueType.UInt64:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Bool:
                                _value = Convert.ToUInt64(GetBool());
                                break;
                            case ValueType.Int32:
                                try
                                {
                                    // Negative Int32 values cannot become unsigned and raise
                                    // OverflowException, for example -1.
                                    _value = Convert.ToUInt64(GetInt32());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0UL;
                                }
                                break;
                            case ValueType.Double:
                                try
                                {
                                    _value = Convert.ToUInt64(GetDouble());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0UL;
                                }
                                break;
                            case ValueType.String:
                                try
                                {
                                    _value = Convert.ToUInt64(GetString(), CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0UL;
                                }
                                break;
                            case ValueType.Binary:
                                try
                                {
                                    // BitConverter needs at least 8 bytes. A shorter array,
                                    // including the empty default, raises ArgumentException and
                                    // becomes 0 unless throwOnError is set.
                                    _value = BitConverter.ToUInt64(GetBytes(), 0);
                                }
                                catch (ArgumentException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0UL;
                                }
                                break;
                            case ValueType.UInt32:
                                _value = Convert.ToUInt64(GetUInt32());
                                break;
                            case ValueType.Int64:
                            case ValueType.DateTime:
                            case ValueType.TimeSpan:
                                try
                                {
                                    _value = Convert.ToUInt64(GetInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0UL;
                                }
                                break;

                            default:
                                _value = 0UL;
                                break;
                        }

                        break;

                    case ValueType.UInt32:

                        // drop invalid data
                        switch (oldType)
                        {
                            case ValueType.Bool:
                                _value = Convert.ToUInt32(GetBool());
                                break;
                            case ValueType.Int32:
                                try
                                {
                                    _value = Convert.ToUInt32(GetInt32());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0U;
                                }
                                break;
                            case ValueType.Double:
                                try
                                {
                                    _value = Convert.ToUInt32(GetDouble());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0U;
                                }
                                break;
                            case ValueType.String:
                                try
                                {
                                    _value = Convert.ToUInt32(GetString(), CultureInfo.InvariantCulture);
                                }
                                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0U;
                                }
                                break;
                            case ValueType.Int64:
                            case ValueType.DateTime:
                            case ValueType.TimeSpan:
                                try
                                {
                                    _value = Convert.ToUInt32(GetInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0U;
                                }
                                break;
                            case ValueType.UInt64:
                                try
                                {
                                    _value = Convert.ToUInt32(GetUInt64());
                                }
                                catch (OverflowException)
                                {
                                    if (throwOnError)
                                    {
                                        throw;
                                    }

                                    _value = 0U;
                                }
                                break;
                            default:
                                _value = 0U;
                                break;
                        }

                        break;
                    case ValueType.Event:
                        // An Event, Message or Alarm object survives only when coming from Any
                        // with a matching object stored. Every other source gets a fresh default
                        // instance.
                        if (oldType != ValueType.Any || !(_value is Event))
                        {
                            _value = new Event();
                        }

                        break;
                    case ValueType.Message:
                        if (oldType != ValueType.Any || !(_value is Message))
                        {
                            _value = new Message();
                        }

                        break;
                    case ValueType.Alarm:
                        if (oldType != ValueType.Any || !(_value is Alarm))
                        {
                            _value = new Alarm();
                        }

                        break;
                }

                // The tag is written last, after the payload is converted. The Get calls above
                // still read the old tag, and they depend on that to return the old value.
                _type = type;
            }
        }

        #endregion

        #region Static conversion methods

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable Boolean value.
        /// </summary>
        /// <param name="value">An immutable Boolean value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromBoolean(Boolean value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 8-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 8-bit unsigned integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromByte(Byte value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 8-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 8-bit signed integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromSByte(SByte value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable Unicode character.
        /// </summary>
        /// <param name="value">An immutable Unicode character value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromChar(Char value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 128-bit decimal number value.
        /// </summary>
        /// <param name="value">An immutable 128-bit decimal number value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromDecimal(Decimal value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 16-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 16-bit signed integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromInt16(Int16 value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 16-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 16-bit unsigned integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromUInt16(UInt16 value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 32-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 32-bit signed integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromInt32(Int32 value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 32-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 32-bit unsigned integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromUInt32(UInt32 value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 64-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 64-bit signed integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromInt64(Int64 value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 64-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 64-bit unsigned integer value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromUInt64(UInt64 value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 64-bit floating point number value.
        /// </summary>
        /// <param name="value">An immutable 64-bit floating point number value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromDouble(Double value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable 32-bit floating point number value.
        /// </summary>
        /// <param name="value">An immutable 32-bit floating point number value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromSingle(Single value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable Unicode character string value.
        /// </summary>
        /// <param name="value">An immutable Unicode character string value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromString(String value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="Access" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Access" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromAccess(Access value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="Alarm" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Alarm" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromAlarm(Alarm value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable array of 8-bit unsigned integer values.
        /// </summary>
        /// <param name="value">An immutable array of 8-bit unsigned integer values.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromBytes(Byte[] value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="Event" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Event" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromEvent(Event value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="Message" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Message" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromMessage(Message value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="Severity" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Severity" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromSeverity(Severity value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="DateTime" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="DateTime" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromDateTime(DateTime value)
        {
            return value;
        }

        /// <summary>
        /// Creates a new <see cref="Value" /> given an immutable <see cref="TimeSpan" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="TimeSpan" /> value.</param>
        /// <returns>A new <see cref="Value" /> instance, or <c>null</c> on conversion failure.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static Value FromTimeSpan(TimeSpan value)
        {
            return value;
        }

        /// <summary>
        /// Returns this <see cref="Value"/> instance.
        /// </summary>
        /// <returns>This instance.</returns>
        public virtual Value ToValue()
        {
            return this;
        }

        /// <summary>
        /// Copies the elements of the current <see cref="Value" /> to a
        /// new array of <see cref="Value" />s.
        /// </summary>
        /// <returns>A new array of <see cref="Value" /> elements
        /// containing copies of the elements of the current <see cref="Value" />.</returns>
        public Value[] ToArray()
        {
            return _value switch
            {
                Value[] result => result,
                List<Value> result => result.ToArray(),
                _ => Array.Empty<Value>(),
            };
        }

        /// <summary>
        /// Creates a Boolean value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable Boolean value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool ToBoolean()
        {
            return GetBool();
        }

        /// <summary>
        /// Creates an 8-bit unsigned integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 8-bit unsigned integer value, or <c>null</c> on any conversion error.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Byte ToByte()
        {
            return GetByte();
        }

        /// <summary>
        /// Creates an 8-bit signed integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 8-bit signed integer value, or <c>null</c> on any conversion error.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SByte ToSByte()
        {
            return GetSByte();
        }

        /// <summary>
        /// Creates a Unicode character value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable Unicode character value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Char ToChar()
        {
            return GetChar();
        }

        /// <summary>
        /// Creates a 128-bit decimal number value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 128-bit decimal number value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Decimal ToDecimal()
        {
            return GetDecimal();
        }

        /// <summary>
        /// Creates a 16-bit signed integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 16-bit signed integer value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int16 ToInt16()
        {
            return GetInt16();
        }

        /// <summary>
        /// Creates a 16-bit unsigned integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 16-bit unsigned integer value, or <c>null</c> on any conversion error.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt16 ToUInt16()
        {
            return GetUInt16();
        }

        /// <summary>
        /// Creates a 32-bit signed integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 32-bit signed integer value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 ToInt32()
        {
            return GetInt32();
        }

        /// <summary>
        /// Creates a 32-bit unsigned integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 32-bit unsigned integer value, or <c>null</c> on any conversion error.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt32 ToUInt32()
        {
            return GetUInt32();
        }

        /// <summary>
        /// Creates a 64-bit signed integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 64-bit signed integer value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int64 ToInt64()
        {
            return GetInt64();
        }

        /// <summary>
        /// Creates a 64-bit unsigned integer value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 64-bit unsigned integer value, or <c>null</c> on any conversion error.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt64 ToUInt64()
        {
            return GetUInt64();
        }

        /// <summary>
        /// Creates a 64-bit floating point number value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 64-bit floating point number value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Double ToDouble()
        {
            return GetDouble();
        }

        /// <summary>
        /// Creates a 32-bit floating point number value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A Nullable 32-bit floating point number value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Single ToSingle()
        {
            return GetSingle();
        }

        /// <summary>
        /// Creates an <see cref="Access" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>An <see cref="Access" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Access ToAccess()
        {
            return GetAccess();
        }

        /// <summary>
        /// Creates an <see cref="Alarm" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>An <see cref="Alarm" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Alarm ToAlarm()
        {
            return GetAlarm();
        }

        /// <summary>
        /// Creates an immutable array of 8-bit unsigned integer values. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>An immutable array of 8-bit unsigned integer values, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Byte[] ToBytes()
        {
            return GetBytes();
        }

        /// <summary>
        /// Creates an <see cref="Event" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>An <see cref="Event" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Event ToEvent()
        {
            return GetEvent();
        }

        /// <summary>
        /// Creates a <see cref="Message" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A <see cref="Message" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Message ToMessage()
        {
            return GetMessage();
        }

        /// <summary>
        /// Creates a <see cref="Severity" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A <see cref="Severity" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Severity ToSeverity()
        {
            return GetSeverity();
        }

        /// <summary>
        /// Creates a <see cref="DateTime" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A <see cref="DateTime" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DateTime ToDateTime()
        {
            return GetDateTime();
        }

        /// <summary>
        /// Creates a <see cref="TimeSpan" /> value. The value may or may not match the underlying value.
        /// </summary>
        /// <returns>A <see cref="TimeSpan" /> value, or <c>null</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public TimeSpan ToTimeSpan()
        {
            return GetTimeSpan();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Boolean GetBool([AllowNull] IFormatProvider provider)
        {
            // Only a Bool value reads as true or false. Every other type, including the number 1
            // or the string "True", reads as false.
            return _type == ValueType.Bool && Convert.ToBoolean(_value, provider);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Boolean GetBool()
        {
            return GetBool(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Byte GetByte()
        {
            // The narrowing throws OverflowException when the Int32 is outside the target range,
            // for example 300 to Byte or -1 to UInt16. It does not return zero.
            return Convert.ToByte(GetInt32());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SByte GetSByte()
        {
            return Convert.ToSByte(GetInt32());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Char GetChar()
        {
            // Convert.ToChar throws OverflowException for negative values or values above 65535.
            return Convert.ToChar(GetInt32());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Decimal GetDecimal()
        {
            // A non-Binary value gives an empty array here, and the helper decides what an empty
            // array means as a decimal.
            return Memory.GetDecimal(GetBytes());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int16 GetInt16()
        {
            return Convert.ToInt16(GetInt32());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt16 GetUInt16()
        {
            return Convert.ToUInt16(GetInt32());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 GetInt32([AllowNull] IFormatProvider provider)
        {
            // Only Int32, Double and UInt32 are read. Int64, DateTime and the rest return 0, and a
            // Double is rounded to the nearest even integer, so 2.5 gives 2.
            return _type == ValueType.Int32 || _type == ValueType.Double || _type == ValueType.UInt32 ? Convert.ToInt32(_value, provider) : 0;
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 GetInt32()
        {
            return GetInt32(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt32 GetUInt32([AllowNull] IFormatProvider provider)
        {
            // Bool is accepted here but not by GetInt32, so true reads as 1U. A negative Int32 or
            // Double throws OverflowException.
            return _type == ValueType.Bool || _type == ValueType.Int32 || _type == ValueType.Double || _type == ValueType.UInt32 ? Convert.ToUInt32(_value, provider) : 0U;
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt32 GetUInt32()
        {
            return GetUInt32(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int64 GetInt64([AllowNull] IFormatProvider provider)
        {
            // DateTime and TimeSpan read back their raw tick counts. Int32 and UInt32 values are
            // not widened and return 0.
            return _type == ValueType.Int64 || _type == ValueType.DateTime || _type == ValueType.TimeSpan ? Convert.ToInt64(_value, provider) : 0L;
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int64 GetInt64()
        {
            return GetInt64(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt64 GetUInt64([AllowNull] IFormatProvider provider)
        {
            // Only UInt64 is read. Every smaller unsigned or signed number returns 0.
            return _type == ValueType.UInt64 ? Convert.ToUInt64(_value, provider) : 0UL;
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public UInt64 GetUInt64()
        {
            return GetUInt64(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        public Single GetSingle()
        {
            // Narrowing to float can lose precision, and values above float's range become
            // infinity rather than throwing.
            return Convert.ToSingle(GetDouble());
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Double GetDouble([AllowNull] IFormatProvider provider)
        {
            // Bool reads as 1.0 or 0.0, but Int64, UInt64 and the tick types return 0.0.
            return _type == ValueType.Bool || _type == ValueType.Int32 || _type == ValueType.Double || _type == ValueType.UInt32 ? Convert.ToDouble(_value, provider) : 0.0;
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Double GetDouble()
        {
            return GetDouble(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public String GetString([AllowNull] IFormatProvider provider)
        {
            // Only String values are returned. Other types give an empty string rather than a
            // formatted number; use ToString for that.
            return _type == ValueType.String ? Convert.ToString(_value, provider) : String.Empty;
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public String GetString()
        {
            return GetString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Access GetAccess()
        {
            // The cast performs no check that the number is a defined Access member.
            return (Access)GetInt32();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Alarm GetAlarm()
        {
            // The stored object itself is returned, not a copy, so changes to it show through this
            // value. Other types get a fresh default Alarm each call.
            return (_type == ValueType.Alarm && !(_value is null)) ? (Alarm)_value : new Alarm();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Byte[] GetBytes()
        {
            // The stored array itself is returned, so writing into it changes this value. Other
            // types share one empty array.
            return (_type == ValueType.Binary && !(_value is null)) ? (Byte[])_value : Array.Empty<Byte>();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Event GetEvent()
        {
            return (_type == ValueType.Event && !(_value is null)) ? (Event)_value : new Event();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Message GetMessage()
        {
            return (_type == ValueType.Message && !(_value is null)) ? (Message)_value : new Message();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Severity GetSeverity()
        {
            return (Severity)GetInt32();
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DateTime GetDateTime([AllowNull] IFormatProvider provider)
        {
            // Non-date types read as the Unix epoch, not DateTime.MinValue. The result is always
            // of Utc kind.
            return _type != ValueType.DateTime ? UnixTime.UnixEpoch : FromUniversalTicks(Convert.ToInt64(_value, provider));
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DateTime GetDateTime()
        {
            return GetDateTime(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public TimeSpan GetTimeSpan([AllowNull] IFormatProvider provider)
        {
            // Non-duration types read as zero, and the stored ticks map one to one to a TimeSpan.
            return _type != ValueType.TimeSpan ? TimeSpan.Zero : TimeSpan.FromTicks(Convert.ToInt64(_value, provider));
        }

        /// <summary>
        /// Creates a copy of the actual value.
        /// </summary>
        /// <returns>A copy of the actual value, or <c>0</c> on any conversion error.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public TimeSpan GetTimeSpan()
        {
            return GetTimeSpan(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Set Methods

        /// <summary>
        /// Updates the value of the current instance with a new Boolean value.
        /// </summary>
        /// <param name="value">An immutable Boolean value.</param>
        public void SetValue(Boolean value)
        {
            ModifyValue(ValueType.Bool, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new 8-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 8-bit unsigned integer value.</param>
        [CLSCompliant(false)]
        public void SetValue(Byte value)
        {
            // Small integer setters widen to Int32, so the type becomes Int32 after the call.
            SetValue(Convert.ToInt32(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a new 8-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 8-bit signed integer value.</param>
        [CLSCompliant(false)]
        public void SetValue(SByte value)
        {
            SetValue(Convert.ToInt32(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a new Unicode character value.
        /// </summary>
        /// <param name="value">An immutable Unicode character value.</param>
        [CLSCompliant(false)]
        public void SetValue(Char value)
        {
            SetValue(Convert.ToInt32(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a new 128-bit decimal number value.
        /// </summary>
        /// <param name="value">An immutable 128-bit decimal number value.</param>
        public void SetValue(Decimal value)
        {
            // Stores the decimal in its binary form, so the type becomes Binary, not a number
            // type.
            SetValue(value.GetBytes());
        }

        /// <summary>
        /// Updates the value of the current instance with a new 16-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 16-bit signed integer value.</param>
        public void SetValue(Int16 value)
        {
            SetValue(Convert.ToInt32(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a new 16-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 16-bit unsigned integer value.</param>
        [CLSCompliant(false)]
        public void SetValue(UInt16 value)
        {
            SetValue(Convert.ToInt32(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a new 32-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 32-bit signed integer value.</param>
        public void SetValue(Int32 value)
        {
            ModifyValue(ValueType.Int32, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new 32-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 32-bit unsigned integer value.</param>
        [CLSCompliant(false)]
        public void SetValue(UInt32 value)
        {
            ModifyValue(ValueType.UInt32, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new 64-bit signed integer value.
        /// </summary>
        /// <param name="value">An immutable 64-bit signed integer value.</param>
        public void SetValue(Int64 value)
        {
            ModifyValue(ValueType.Int64, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new 64-bit unsigned integer value.
        /// </summary>
        /// <param name="value">An immutable 64-bit unsigned integer value.</param>
        [CLSCompliant(false)]
        public void SetValue(UInt64 value)
        {
            ModifyValue(ValueType.UInt64, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new 32-bit floating point number value.
        /// </summary>
        /// <param name="value">An immutable 32-bit floating point number value.</param>
        public void SetValue(Single value)
        {
            // The float is widened and stored as Double, so the type becomes Double.
            SetValue(Convert.ToDouble(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a new 64-bit floating point number value.
        /// </summary>
        /// <param name="value">An immutable 64-bit floating point number value.</param>
        public void SetValue(Double value)
        {
            ModifyValue(ValueType.Double, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new Unicode character string value.
        /// </summary>
        /// <param name="value">An immutable Unicode character string value.</param>
        public void SetValue(String value)
        {
            // A null string is stored as an empty string, like the constructor does.
            ModifyValue(ValueType.String, value ?? String.Empty);
        }

        /// <summary>
        /// Updates the value of the current instance with a new <see cref="Access" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Access" /> value.</param>
        public void SetValue(Access value)
        {
            SetValue(Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Updates the value of the current instance with a new <see cref="Alarm" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Alarm" /> value.</param>
        public void SetValue(Alarm value)
        {
            ModifyValue(ValueType.Alarm, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new immutable array of 8-bit unsigned integer values.
        /// </summary>
        /// <param name="value">An immutable array of 8-bit unsigned integer values.</param>
        public void SetValue(Byte[] value)
        {
            // The array is kept by reference and may be null. GetBytes then returns an empty array
            // for a null payload.
            ModifyValue(ValueType.Binary, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new <see cref="Event" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Event" /> value.</param>
        public void SetValue(Event value)
        {
            ModifyValue(ValueType.Event, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a new <see cref="Message" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Message" /> value.</param>
        public void SetValue(Message value)
        {
            ModifyValue(ValueType.Message, value);
        }

        /// <summary>
        /// Updates the value of the current instance with a <see cref="Severity" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="Severity" /> value.</param>
        public void SetValue(Severity value)
        {
            SetValue(Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Updates the value of the current instance with a <see cref="DateTime" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="DateTime" /> value.</param>
        public void SetValue(DateTime value)
        {
            // The date is validated first, so an out-of-range or Local date throws and leaves the
            // old value in place.
            ModifyValue(ValueType.DateTime, ToUniversalTicks(value));
        }

        /// <summary>
        /// Updates the value of the current instance with a <see cref="TimeSpan" /> value.
        /// </summary>
        /// <param name="value">An immutable <see cref="TimeSpan" /> value.</param>
        public void SetValue(TimeSpan value)
        {
            ModifyValue(ValueType.TimeSpan, value.Ticks);
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Changes the current <see cref="ValueType"/> to a new <see cref="ValueType"/>.
        /// </summary>
        /// <param name="type">Type to change to.</param>
        /// <exception cref="InvalidCastException">The value cannot be converted to the new implied type.</exception>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        public void ChangeType(ValueType type)
        {
            // The public path always throws on failed conversions. Only internal callers can ask
            // for fallback defaults.
            ChangeType(type, true);
        }

        /// <summary>
        /// Adds an object with the provided key and value to the <see cref="Value" />.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        public void AddOrUpdate(String key, Value value)
        {
            // change type to struct if no type is given (vector types can't be converted)
            if (_type == ValueType.Null)
            {
                // Only Null is promoted to Struct. A Vector or scalar stays as it is, and the call
                // below then does nothing.
                ChangeType(ValueType.Struct);
            }

            // No exception here; for a non-dictionary the update is silently skipped.
            var dictionary = ConvertToGenericDictionary(false);

            if (!(dictionary is null))
            {
                // The indexer overwrites an existing key instead of throwing, unlike Add.
                dictionary[key] = value;
            }
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the vector.
        /// </summary>
        /// <param name="values">The collection whose elements should be added to the end of the vector.
        /// The collection itself cannot be <c>null</c>, but it can contain elements that are <c>null</c>,
        /// if type <see cref="Value" /> is a reference type.</param>
        public void AddRange(IEnumerable<Value> values)
        {
            // change type to vector if no type is given
            if (_type == ValueType.Null)
            {
                // Null becomes an empty vector first, so the first AddRange on a fresh value
                // works.
                ChangeType(ValueType.Vector);
            }

            var list = ConvertToList(false);

            // Ignored when the vector holds a Value[] or the value is not a vector. A null
            // sequence makes List.AddRange throw.
            list?.AddRange(values);
        }

        /// <summary>
        /// Removes a range of elements from the vector.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
        /// <param name="count">The number of elements to remove.</param>
        public void RemoveRange(Int32 index, Int32 count)
        {
            var list = ConvertToList(false);

            // Ignored for non-list payloads. Out-of-range arguments throw
            // ArgumentOutOfRangeException or ArgumentException from List.
            list?.RemoveRange(index, count);
        }

        /// <summary>
        /// Returns a hash code that represents this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override Int32 GetHashCode()
        {
            // The hash covers both the tag and the payload recursively, so equal collections must
            // hash alike. Mutating a collection changes the hash of a value held as a dictionary
            // key.
            return HashCodeHelper<Value>.Default.GenerateRecursive(new Object[] { _type, _value });
        }

        /// <summary>
        /// Returns an HMI compliant string value.
        /// </summary>
        /// <returns>A string representing the HMI value.</returns>
        public override String ToString()
        {
            String value;

            switch (_type)
            {
                case ValueType.Binary:
                    // Binary prints as Base64, for example the bytes 1, 2, 3 print "AQID".
                    value = Convert.ToBase64String(GetBytes());
                    break;
                case ValueType.DateTime:
                    // Dates print in the current culture here, while ChangeType and ToType use the
                    // invariant culture. The two strings can differ between machines.
                    value = Temporal.ToString(GetDateTime(), CultureInfo.CurrentCulture);
                    break;
                case ValueType.TimeSpan:
                    value = XmlConvert.ToString(GetTimeSpan());
                    break;
                default:
                    // Other types print through Convert in the current culture, so 1.5 may print
                    // as "1,5". Null prints as an empty string, and collections print their CLR
                    // type name.
                    value = Convert.ToString(_value, CultureInfo.CurrentCulture);
                    break;
            }

            return value;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Compares the HMI value to a specified Boolean value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed Boolean value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(bool other)
        {
            // The primitive is wrapped through its implicit conversion first, so it is compared
            // under the wrapped type, for example a byte as Int32.
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 8-bit unsigned integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 8-bit unsigned integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(byte other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 8-bit signed integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 8-bit signed integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(sbyte other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified Unicode character value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed Unicode character value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(char other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 128-bit decimal number value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 128-bit decimal number value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(decimal other)
        {
            // A decimal becomes a Binary value, so it is compared as bytes, not numerically
            // against Int32 or Double values.
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 16-bit signed integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 16-bit signed integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(short other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 16-bit unsigned integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 16-bit unsigned integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(ushort other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 32-bit signed integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 32-bit signed integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(int other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 32-bit unsigned integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 32-bit unsigned integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(uint other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 64-bit signed integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 64-bit signed integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(long other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 64-bit unsigned integer value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 64-bit unsigned integer value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(ulong other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 32-bit floating point number value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 32-bit floating point number value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(float other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified 64-bit floating point number value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed 64-bit floating point number value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(double other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified Unicode character string value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed Unicode character string value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(String other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="Access" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="Access" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(Access other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="Alarm" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="Alarm" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(Alarm other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified immutable array of 8-bit unsigned integer values and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed immutable array of 8-bit unsigned integer values.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(Byte[] other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="Event" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="Event" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(Event other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="Message" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="Message" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(Message other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="Severity" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="Severity" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(Severity other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="DateTime" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="DateTime" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(DateTime other)
        {
            return CompareTo((Value)other);
        }

        /// <summary>
        /// Compares the HMI value to a specified <see cref="TimeSpan" /> value and indicates whether this instance
        /// precedes, follows, or appears in the same position in the sort order as the specified
        /// value.
        /// </summary>
        /// <param name="other">A boxed <see cref="TimeSpan" /> value.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the <paramref name="other"/> parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Int32 CompareTo(TimeSpan other)
        {
            return CompareTo((Value)other);
        }

        #endregion

        #region IDictionary

        /// <summary>
        /// Gets an <see cref="ICollection" /> containing the keys in the dictionary.
        /// </summary>
        /// <value>An <see cref="ICollection" /> containing the keys in the dictionary.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ICollection IDictionary.Keys
        {
            get
            {
                var dictionary = ConvertToNonGenericDictionary(false);

                // Returns null instead of throwing when the value is not a dictionary.
                return dictionary?.Keys;
            }
        }

        /// <summary>
        /// Gets an <see cref="ICollection" /> containing the values in the dictionary.
        /// </summary>
        /// <value>An <see cref="ICollection" /> containing the values in the dictionary.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ICollection IDictionary.Values
        {
            get
            {
                var dictionary = ConvertToNonGenericDictionary(false);

                return dictionary?.Values;
            }
        }

        /// <summary>
        /// Gets an <see cref="ICollection{T}" /> containing the keys of the dictionary.
        /// </summary>
        /// <value>An <see cref="ICollection{T}" /> containing the keys of the dictionary.</value>
        [SuppressMessage("Usage", "CA1002:Do not expose generic lists")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ICollection<String> Keys
        {
            get
            {
                var dictionary = ConvertToGenericDictionary(false);

                // Returns null, not an empty collection, for any non-dictionary value, so callers
                // must check for null.
                return dictionary?.Keys;
            }
        }

        /// <summary>
        /// Gets an <see cref="ICollection{T}" /> containing the values of the dictionary.
        /// </summary>
        /// <value>An <see cref="ICollection{T}" /> containing the values of the dictionary.</value>
        [SuppressMessage("Usage", "CA1002:Do not expose generic lists")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ICollection<Value> Values
        {
            get
            {
                var dictionary = ConvertToGenericDictionary(false);

                return dictionary?.Values;
            }
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <param name="key">The key of the element to get or set.</param>
        /// <returns>
        /// The element with the specified key.
        /// </returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of key/value pairs.</exception>
        /// <exception cref="KeyNotFoundException">The key was not found.</exception>
        public Value this[String key]
        {
            get
            {
                var dictionary = ConvertToGenericDictionary(false);

                // Reading from a non-dictionary gives a new Null value, but reading a missing key
                // from a dictionary throws KeyNotFoundException.
                return dictionary is null ? new Value() : dictionary[key];
            }
            set
            {
                // Writing always requires a Map or Struct and throws InvalidOperationException
                // otherwise. Null is not promoted here, unlike Add.
                var dictionary = ConvertToGenericDictionary(true);

                dictionary[key] = value;
            }
        }

        /// <summary>
        /// Adds an object with the provided key and value to the <see cref="Value" />.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        public void Add(string key, Value value)
        {
            // change type to struct if no type is given (vector types can't be converted)
            if (_type == ValueType.Null)
            {
                // Only a Null value is promoted to Struct. For other non-dictionary types the Add
                // below does nothing.
                ChangeType(ValueType.Struct);
            }

            var dictionary = ConvertToGenericDictionary(false);

            // Dictionary.Add throws ArgumentException for a duplicate key; use AddOrUpdate to
            // overwrite.
            dictionary?.Add(key, value);
        }

        /// <summary>
        /// Adds a key/value pair to the dictionary.
        /// </summary>
        /// <param name="item">The key/value pair to add.</param>
        public void Add(KeyValuePair<String, Value> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Determines whether the dictionary contains a specific key/value pair.
        /// </summary>
        /// <param name="item">The key-value pair to locate in the <see cref="Value" />.</param>
        /// <returns><c>true</c> if item is found in the <see cref="Value" />; otherwise, <c>false</c>.</returns>
        public bool Contains(KeyValuePair<String, Value> item)
        {
            // Unlike Remove and TryGetValue, this throws for a non-dictionary instead of returning
            // false.
            var dictionary = ConvertToGenericDictionary(true);

            return dictionary.Contains(item);
        }

        /// <summary>
        /// Determines whether the dictionary contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the dictionary.</param>
        /// <returns><c>true</c> if the dictionary contains an element with the key; otherwise, <c>false</c>.</returns>
        public bool ContainsKey(string key)
        {
            // Throws InvalidOperationException for non-dictionaries, so a Null value cannot simply
            // be probed for a key.
            var dictionary = ConvertToGenericDictionary(true);

            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Copies the elements of the dictionary to an array, starting at a particular
        /// array index.
        /// </summary>
        /// <param name="array">The one-dimensional array that is the destination of the elements copied from the dictionary.
        /// The array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        /// <exception cref="InvalidOperationException">The value is not a dictionary.</exception>
        public void CopyTo(KeyValuePair<String, Value>[] array, int arrayIndex)
        {
            var dictionary = ConvertToGenericDictionary(true);

            dictionary.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the element with the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns><c>true</c> if the element is successfully removed; otherwise, <c>false</c>. This method also
        /// returns <c>false</c> if key was not found in the dictionary.</returns>
        public bool Remove(string key)
        {
            var dictionary = ConvertToGenericDictionary(false);

            if (dictionary is null)
            {
                // A non-dictionary has nothing to remove, so false is returned rather than an
                // exception.
                return false;
            }

            // ReSharper disable once PossibleNullReferenceException
            return dictionary.Remove(key);
        }

        /// <summary>
        /// Removes a key/value pair from the dictionary.
        /// </summary>
        /// <param name="item">The key/value pair to remove.</param>
        /// <returns><c>true</c> if the element is successfully removed; otherwise, <c>false</c>. This method also
        /// returns <c>false</c> if item was not found in the dictionary.</returns>
        public bool Remove(KeyValuePair<String, Value> item)
        {
            var dictionary = ConvertToGenericDictionary(false);

            if (dictionary is null)
            {
                return false;
            }

            // ReSharper disable once PossibleNullReferenceException
            return dictionary.Remove(item);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get.</param>
        /// <param name="value">When this method returns, contains the value associated with the
        /// specified key, if the key is found; otherwise, the default value for the type of the value parameter.</param>
        /// <returns><c>true</c> if the dictionary contains an element with the specified key; otherwise, <c>false</c>.</returns>
        public bool TryGetValue(string key, out Value value)
        {
            var dictionary = ConvertToGenericDictionary(false);

            if (dictionary is null)
            {
                // The out value is null here, not a Null-typed Value.
                value = null;

                return false;
            }

            // ReSharper disable once PossibleNullReferenceException
            return dictionary.TryGetValue(key, out value);
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Determines whether the HMI value equals a specified Boolean value.
        /// </summary>
        /// <param name="other">A Boolean value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(bool other)
        {
            // The argument is wrapped first, so Equals(true) matches only a Bool value, and
            // Equals((byte)1) matches an Int32 value of 1.
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 8-bit unsigned integer value.
        /// </summary>
        /// <param name="other">A 8-bit unsigned integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(byte other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 8-bit signed integer value.
        /// </summary>
        /// <param name="other">A 8-bit signed integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(sbyte other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified Unicode character value.
        /// </summary>
        /// <param name="other">A Unicode character value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(char other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 128-bit decimal number value.
        /// </summary>
        /// <param name="other">A 128-bit decimal number value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(decimal other)
        {
            // A decimal wraps to a Binary value, so it equals only a value holding the same bytes.
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 16-bit signed integer value.
        /// </summary>
        /// <param name="other">A 16-bit signed integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(short other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 16-bit unsigned integer value.
        /// </summary>
        /// <param name="other">A 16-bit unsigned integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(ushort other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 32-bit signed integer value.
        /// </summary>
        /// <param name="other">A 32-bit signed integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(int other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 32-bit unsigned integer value.
        /// </summary>
        /// <param name="other">A 32-bit unsigned integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(uint other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 64-bit signed integer value.
        /// </summary>
        /// <param name="other">A 64-bit signed integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(long other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 64-bit unsigned integer value.
        /// </summary>
        /// <param name="other">A 64-bit unsigned integer value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(ulong other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 32-bit floating point number value.
        /// </summary>
        /// <param name="other">A 32-bit floating point number value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(float other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified 64-bit floating point number value.
        /// </summary>
        /// <param name="other">A 64-bit floating point number value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(double other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified Unicode character string value.
        /// </summary>
        /// <param name="other">A Unicode character string value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(String other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="Access" /> value.
        /// </summary>
        /// <param name="other">A <see cref="Access" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(Access other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="Alarm" /> value.
        /// </summary>
        /// <param name="other">A <see cref="Alarm" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(Alarm other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified immutable array of 8-bit unsigned integer values.
        /// </summary>
        /// <param name="other">A immutable array of 8-bit unsigned integer values to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(Byte[] other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="Event" /> value.
        /// </summary>
        /// <param name="other">A <see cref="Event" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(Event other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="Message" /> value.
        /// </summary>
        /// <param name="other">A <see cref="Message" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(Message other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="Severity" /> value.
        /// </summary>
        /// <param name="other">A <see cref="Severity" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(Severity other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="DateTime" /> value.
        /// </summary>
        /// <param name="other">A <see cref="DateTime" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(DateTime other)
        {
            return Equals((Value)other);
        }

        /// <summary>
        /// Determines whether the HMI value equals a specified <see cref="TimeSpan" /> value.
        /// </summary>
        /// <param name="other">A <see cref="TimeSpan" /> value to compare with this value.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">The value is <c>null</c>.</exception>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool Equals(TimeSpan other)
        {
            return Equals((Value)other);
        }

        #endregion

        #region ICollection

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        /// <value>The number of elements that exist in the value, or 0 if they do not.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Count => CountCore;

        /// <summary>
        /// Gets a value indicating whether the collection or dictionary held by this value is read-only.
        /// </summary>
        /// <value><c>true</c> if the held collection or dictionary is read-only; for other values,
        /// <c>true</c> if this value contains a JSON object or property that is not supported under
        /// the HMI JSON hypermedia and manifest schemas; otherwise, <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual bool IsReadOnly
        {
            get
            {
                switch (_type)
                {
                    case ValueType.Vector:
                        if (_value is Value[] array)
                        {
                            // A Value[] reports read-only as false, since arrays allow element
                            // writes, even though it cannot grow.
                            return array.IsReadOnly;
                        }

                        // The direct cast throws InvalidCastException if a Vector payload is not a
                        // collection of values. A null payload reports read-only.
                        var collectionValue = (ICollection<Value>)_value;

                        if (collectionValue != null)
                        {
                            return collectionValue.IsReadOnly;
                        }

                        return true;

                    case ValueType.Map:
                    case ValueType.Struct:
                        // A Map or Struct without a dictionary reports read-only, so callers do
                        // not try to write into nothing.
                        var mapStructValue = (IDictionary<String, Value>)_value;

                        if (mapStructValue != null)
                        {
                            return mapStructValue.IsReadOnly;
                        }

                        return true;

                    case ValueType.Any:
                        if (_value is Value[] anyArray)
                        {
                            return anyArray.IsReadOnly;
                        }

                        if (_value is ICollection<Value> anyCollection)
                        {
                            return anyCollection.IsReadOnly;
                        }

                        if (_value is IDictionary<String, Value> anyDictionary)
                        {
                            return anyDictionary.IsReadOnly;
                        }

                        // An Any payload that is no collection falls through to the JSON check
                        // like a scalar.
                        break;
                }

                // Scalars are read-only only when this instance carries unsupported JSON content,
                // which depends on ContainsJsonCore.
                return ContainsJson;
            }
        }

        #endregion

        #region IList

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>
        /// The element at the specified index.
        /// </returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of values.</exception>
        /// <exception cref="IndexOutOfRangeException">Index is out of range.</exception>
        public Value this[Int32 index]
        {
            get
            {
                var list = ConvertToIList(false);

                // Reading from a non-list gives a new Null value. An out-of-range index on a list
                // throws ArgumentOutOfRangeException.
                return list == null ? new Value() : list[index];
            }
            set
            {
                // Writing requires a Vector tag and throws otherwise. Writing into a Value[]
                // works, but the index must be in range.
                var list = ConvertToIList(true);

                list[index] = value;
            }
        }

        /// <summary>
        /// Resets the vector to an empty state by releasing the items and freeing memory.
        /// </summary>
        public void Clear()
        {
            switch (_type)
            {
                case ValueType.Vector:
                    var list = ConvertToIList(false);

                    // For a Value[] payload, IList.Clear throws NotSupportedException, since
                    // arrays cannot shrink.
                    list?.Clear();
                    break;

                case ValueType.Map:
                case ValueType.Struct:
                    var dictionary = ConvertToNonGenericDictionary(false);

                    dictionary?.Clear();
                    break;

                case ValueType.Binary:
                    // Binary clears to a shared empty array through ModifyValue, so overrides see
                    // the change. Scalars and strings are left untouched.
                    ModifyValue(_type, Array.Empty<Byte>());
                    break;
            }
        }

        /// <summary>
        /// Determines the index of a specific value in the vector.
        /// </summary>
        /// <param name="item">The object to locate in the vector.</param>
        /// <returns>The index of item if found in the list; otherwise, -1.</returns>
        int IList<Value>.IndexOf(Value item)
        {
            return IndexOf(item);
        }

        /// <summary>
        /// Determines the index of a specific value in the vector.
        /// </summary>
        /// <param name="item">The object to locate in the vector.</param>
        /// <returns>The index of item if found in the list; otherwise, -1.</returns>
        public int IndexOf(Value item)
        {
            var list = ConvertToIList(false);

            // A non-list reports -1 rather than throwing, the same as a missing item.
            return list?.IndexOf(item) ?? ItemNotFound;
        }

        /// <summary>
        /// Inserts value at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The value to insert into the vector.</param>
        /// <exception cref="InvalidOperationException">Value must be a collection of values.</exception>
        public void Insert(int index, Value item)
        {
            var list = ConvertToIList(true);

            // Insert requires a Vector tag. A Value[] payload throws NotSupportedException because
            // arrays cannot grow.
            list.Insert(index, item);
        }

        /// <summary>
        /// Removes the value at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the value to remove.</param>
        /// <exception cref="IndexOutOfRangeException">Index is out of range.</exception>
        public void RemoveAt(Int32 index)
        {
            var list = ConvertToIList(false);

            // Ignored for non-lists. A Value[] payload throws NotSupportedException.
            list?.RemoveAt(index);
        }

        #endregion

        #region IValueCollection

        /// <summary>
        /// Adds a value to the vector.
        /// </summary>
        /// <param name="item">The value to add to the end of the vector.
        /// The value can be <c>null</c> for reference types.</param>
        public void Add(Value item)
        {
            // change type to vector if no type is given
            if (_type == ValueType.Null)
            {
                // Null is promoted to an empty vector so that the first Add on a fresh value
                // works.
                ChangeType(ValueType.Vector);
            }

            var list = ConvertToIList(false);

            // On a Value[] payload, IList.Add throws NotSupportedException. On any non-list, the
            // item is dropped silently.
            list?.Add(item);
        }

        /// <summary>
        /// Determines whether the value is in the vector.
        /// </summary>
        /// <param name="item">The value to locate in the vector.
        /// The value can be <c>null</c> for reference types.</param>
        /// <returns><c>true</c> if item is found in the vector; otherwise, <c>false</c>.</returns>
        public bool Contains(Value item)
        {
            var list = ConvertToIList(false);

            return list != null && list.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the vector to an array, starting at a particular
        /// array index.
        /// </summary>
        /// <param name="array">The one-dimensional array that is the destination of the elements copied from the vector.
        /// The array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        /// <exception cref="InvalidOperationException">The value is not a collection of values.</exception>
        public void CopyTo(Value[] array, int arrayIndex)
        {
            var list = ConvertToIList(true);

            // Requires a Vector tag and throws InvalidOperationException otherwise. The target
            // array must have room from arrayIndex on.
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes an item from the value as a vector.
        /// </summary>
        /// <param name="item">Object to remove.</param>
        /// <returns><c>true</c> if the element is successfully removed; otherwise, <c>false</c>.</returns>
        public bool Remove(Value item)
        {
            var list = ConvertToIList(false);

            // A non-list returns false. A Value[] payload throws NotSupportedException because
            // arrays cannot shrink.
            return list != null && list.Remove(item);
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerator GetEnumerator()
        {
            switch (_type)
            {
                case ValueType.Vector:
                    return GetListEnumerator();

                case ValueType.Map:
                case ValueType.Struct:
                    // A Map or Struct enumerates as KeyValuePair<string, Value> entries boxed as
                    // object, not as Value elements.
                    return GetGenericDictionaryEnumerator();

                default:
                    // Scalars, including Null, cannot be enumerated. A foreach over an unset value
                    // throws.
                    throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Cannot enumerate a value of type '{0}'.", _type));
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        IEnumerator<Value> IEnumerable<Value>.GetEnumerator()
        {
            // The generic Value enumerator requires a Vector. A Map or Struct throws rather than
            // yielding its values.
            return GetListEnumerator();
        }

        /// <summary>
        /// Gets the data array length in the value depending on the value type.
        /// All values except vectors, maps and structs return 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 CountCore
        {
            get
            {
                // A Value[] also implements ICollection<Value>, so array-backed vectors are
                // counted here as well.
                if (_value is ICollection<Value> valueCollection)
                {
                    return valueCollection.Count;
                }

                if (_value is ICollection<KeyValuePair<String, Value>> pairCollection)
                {
                    return pairCollection.Count;
                }

                // Scalars, strings and Binary all count as zero, so a byte array's length is not
                // reported here.
                return CollectionEmpty;
            }
        }

        #endregion

        #region Value Conversions

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Boolean(Value value)
        {
            // A null reference converts to false, like any non-Bool value.
            return value?.GetBool() ?? false;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Boolean value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Byte(Value value)
        {
            // Conversions to narrow types can throw OverflowException for out-of-range numbers,
            // for example an Int32 of 300 to Byte. Only a null reference gives the default.
            return value?.GetByte() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        public static implicit operator Value(Byte value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator SByte(Value value)
        {
            return value?.GetSByte() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        public static implicit operator Value(SByte value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Char(Value value)
        {
            return value?.GetChar() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        public static implicit operator Value(Char value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Int16(Value value)
        {
            return value?.GetInt16() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Int16 value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator UInt16(Value value)
        {
            return value?.GetUInt16() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        public static implicit operator Value(UInt16 value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Int32(Value value)
        {
            return value?.GetInt32() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Int32 value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator UInt32(Value value)
        {
            return value?.GetUInt32() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        public static implicit operator Value(UInt32 value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Int64(Value value)
        {
            return value?.GetInt64() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Int64 value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator UInt64(Value value)
        {
            return value?.GetUInt64() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [CLSCompliant(false)]
        public static implicit operator Value(UInt64 value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Single(Value value)
        {
            return value?.GetSingle() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Single value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Double(Value value)
        {
            return value?.GetDouble() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Double value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator String(Value value)
        {
            // Non-String values convert to an empty string, while a null reference converts to
            // null.
            return value?.GetString();
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(String value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Access(Value value)
        {
            // A null reference gives Access.None. A non-numeric value gives 0 cast to Access.
            return value?.GetAccess() ?? Access.None;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Access value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Alarm(Value value)
        {
            // A null reference gives null, while a non-Alarm value gives a fresh default Alarm.
            return value?.GetAlarm();
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Alarm value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Event(Value value)
        {
            return value?.GetEvent();
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Event value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Message(Value value)
        {
            return value?.GetMessage();
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Message value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator Severity(Value value)
        {
            // A null reference gives Severity.Verbose instead of the zero-valued member.
            return value?.GetSeverity() ?? Severity.Verbose;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(Severity value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator DateTime(Value value)
        {
            // A null reference gives the Unix epoch, matching what GetDateTime returns for
            // non-date types.
            return value?.GetDateTime() ?? UnixTime.UnixEpoch;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(DateTime value)
        {
            return new Value(value);
        }

        /// <summary>
        /// Converts a value to its .NET counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its .NET counterpart, or in case of <c>null</c> it returns nothing.</returns>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public static implicit operator TimeSpan(Value value)
        {
            return value?.GetTimeSpan() ?? default;
        }

        /// <summary>
        /// Converts a .NET type to its value counterpart.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns><paramref name="value" />converted to its value counterpart, or in case of <c>null</c> it returns nothing.</returns>
        public static implicit operator Value(TimeSpan value)
        {
            return new Value(value);
        }

        #endregion

        #region Convert calls

        /// <summary>
        /// Creates an <see cref="InvalidCastException" />.
        /// </summary>
        /// <param name="type">The type of the object that is being converted from.</param>
        /// <param name="conversionType">The type to convert the object's value to.</param>
        private static InvalidCastException CreateInvalidCastException(ValueType type, Type conversionType)
        {
            return new InvalidCastException(String.Format(CultureInfo.CurrentCulture, "Cannot convert a value of type '{0}' to an instance of type '{1}'.", type, conversionType));
        }

        /// <summary>
        /// Converts Unix time ticks to a <see cref="DateTime" /> value.
        /// </summary>
        /// <param name="ticks">The universal ticks value.</param>
        /// <returns><paramref name="ticks" />converted to ticks.</returns>
        private static DateTime FromUniversalTicks(Int64 ticks)
        {
            // Stored ticks are always read back as UTC. The Kind of the original date is not kept.
            return new DateTime(ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Determines whether the specified type represents <see cref="DateTime" />.
        /// </summary>
        /// <param name="conversionType">The target type of the conversion.</param>
        /// <returns><c>true</c> if <paramref name="conversionType" /> is a <see cref="DateTime" />;
        /// otherwise, <c>false</c>.</returns>
        private static bool IsDateTime(Type conversionType)
        {
            return (conversionType == typeof(DateTime));
        }

        /// <summary>
        /// Determines whether the specified type represents <see cref="TimeSpan" />.
        /// </summary>
        /// <param name="conversionType">The target type of the conversion.</param>
        /// <returns><c>true</c> if <paramref name="conversionType" /> is a <see cref="TimeSpan" />;
        /// otherwise, <c>false</c>.</returns>
        private static bool IsTimeSpan(Type conversionType)
        {
            return (conversionType == typeof(TimeSpan));
        }

        /// <summary>
        /// Converts a value to a <see cref="Value" /> type.
        /// </summary>
        /// <typeparam name="T">The target type of the conversion.</typeparam>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>The HMI value.</returns>
        /// <exception cref="InvalidCastException">The value cannot be converted to the new <see cref="Value"/> type.</exception>
        /// <exception cref="InvalidOperationException">The arrays rank isn't 1. Applies only to vector and map/struct.</exception>
        private T ToType<T>(IFormatProvider provider)
        {
            // The cast unboxes and throws InvalidCastException if ToType returns a different boxed
            // type.
            return (T)ToType(typeof(T), provider);
        }

        /// <summary>
        /// Returns the <see cref="TypeCode">TypeCode</see> for the HMI value.
        /// </summary>
        /// <returns>The enumerated constant, TypeCode, that is the HMI value type of this Value instance.</returns>
        public TypeCode GetTypeCode()
        {
            // Types without a TypeCode counterpart, such as TimeSpan, Binary, collections and the
            // message types, all report Object.
            return _type switch
            {
                ValueType.Null => TypeCode.Empty,
                ValueType.Bool => TypeCode.Boolean,
                ValueType.Int32 => TypeCode.Int32,
                ValueType.Double => TypeCode.Double,
                ValueType.String => TypeCode.String,
                ValueType.Int64 => TypeCode.Int64,
                ValueType.DateTime => TypeCode.DateTime,
                ValueType.UInt32 => TypeCode.UInt32,
                ValueType.UInt64 => TypeCode.UInt64,
                _ => TypeCode.Object,
            };
        }

        /// <summary>
        /// Returns the HMI value as a Boolean.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a Boolean.</returns>
        public Boolean ToBoolean(IFormatProvider provider)
        {
            return ToType<Boolean>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 8-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 8-bit unsigned integer.</returns>
        public Byte ToByte(IFormatProvider provider)
        {
            return ToType<Byte>(provider);
        }

        /// <summary>
        /// Returns the HMI value character value.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a character.</returns>
        public Char ToChar(IFormatProvider provider)
        {
            return ToType<Char>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a Unix time date and time.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a date and time.</returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            return ToType<DateTime>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 128-bit decimal number.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 128-bit decimal number.</returns>
        public Decimal ToDecimal(IFormatProvider provider)
        {
            return ToType<Decimal>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 64-bit floating point number.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 64-bit floating point number.</returns>
        public Double ToDouble(IFormatProvider provider)
        {
            return ToType<Double>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 16-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 16-bit signed integer.</returns>
        [ExcludeFromCodeCoverage]
        public Int16 ToInt16(IFormatProvider provider)
        {
            return ToType<Int16>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 32-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 32-bit signed integer.</returns>
        [ExcludeFromCodeCoverage]
        public Int32 ToInt32(IFormatProvider provider)
        {
            return ToType<Int32>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 64-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 64-bit signed integer.</returns>
        [ExcludeFromCodeCoverage]
        public Int64 ToInt64(IFormatProvider provider)
        {
            return ToType<Int64>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 8-bit signed integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 8-bit signed integer.</returns>
        [CLSCompliant(false)]
        public SByte ToSByte(IFormatProvider provider)
        {
            return ToType<SByte>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 32-bit floating point number.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 32-bit floating point number.</returns>
        [ExcludeFromCodeCoverage]
        public Single ToSingle(IFormatProvider provider)
        {
            return ToType<Single>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a Unicode character string.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a Unicode character string.</returns>
        [ExcludeFromCodeCoverage]
        [SuppressMessage("Usage", "CA2225:Operator overloads have named alternates")]
        public String ToString(IFormatProvider provider)
        {
            return ToType<String>(provider);
        }

        /// <summary>
        /// Converts a value to an HMI value type.
        /// </summary>
        /// <param name="conversionType">The target type of the conversion.</param>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns>The HMI value.</returns>
        /// <exception cref="InvalidCastException">The value cannot be converted to the new <see cref="Value"/> type.</exception>
        /// <exception cref="InvalidOperationException">The value is not defined in the target enumeration.</exception>
        /// <exception cref="ArgumentNullException"/>
        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            // Unlike most members here, a null target type throws instead of falling back to a
            // default.
            if (conversionType is null)
            {
                throw new ArgumentNullException(nameof(conversionType));
            }

            // do not execute all other statements if it's a value type op conversion
            if (Object.ReferenceEquals(conversionType, typeof(Value)))
            {
                // Converting to Value returns this instance itself, not a copy.
                return this;
            }

            var type = _type;
            Object value = null;

            // there are more types this instance can convert to ...
            switch (type)
            {
                case ValueType.Null:
                    // A Null value leaves value null. The final Convert.ChangeType then returns
                    // null for reference types and throws InvalidCastException for value types.
                    break;

                case ValueType.Bool:
                    value = GetBool(provider);
                    break;

                case ValueType.Int32:
                    value = GetInt32(provider);
                    break;

                case ValueType.Double:
                    value = GetDouble(provider);
                    break;

                case ValueType.String:
                    var text = GetString(provider);

                    if (conversionType == typeof(Byte[]))
                    {
                        // Text converts to bytes through Base64, and invalid text throws
                        // FormatException here, with no fallback.
                        return Convert.FromBase64String(text);
                    }

                    if (IsDateTime(conversionType))
                    {
                        // Text becomes a date through DateTime.Parse with the caller's provider,
                        // without the range check used for stored dates.
                        return DateTime.Parse(text, provider);
                    }

                    if (IsTimeSpan(conversionType))
                    {
                        return XmlConvert.ToTimeSpan(text);
                    }

                    value = text;
                    break;

                case ValueType.Vector:
                case ValueType.Map:
                case ValueType.Struct:
                    // Collections can only become Value itself or one of its base types and
                    // interfaces. Anything else is an invalid cast.
                    if (conversionType.IsAssignableFrom(typeof(Value)))
                    {
                        return this;
                    }

                    throw CreateInvalidCastException(type, conversionType);

                case ValueType.Binary:
                    // Binary reads its first bytes in machine byte order for numeric targets. An
                    // array shorter than the target size, such as 2 bytes for Int32, throws
                    // ArgumentException.
                    var array = GetBytes();

                    if (conversionType == typeof(Boolean))
                    {
                        return BitConverter.ToBoolean(array, 0);
                    }

                    if (conversionType == typeof(Char))
                    {
                        return BitConverter.ToChar(array, 0);
                    }

                    if (conversionType == typeof(Single))
                    {
                        return BitConverter.ToSingle(array, 0);
                    }

                    if (conversionType == typeof(Double))
                    {
                        return BitConverter.ToDouble(array, 0);
                    }

                    if (conversionType == typeof(Int16))
                    {
                        return BitConverter.ToInt16(array, 0);
                    }

                    if (conversionType == typeof(UInt16))
                    {
                        return BitConverter.ToUInt16(array, 0);
                    }

                    if (conversionType == typeof(Int32))
                    {
                        return BitConverter.ToInt32(array, 0);
                    }

                    if (conversionType == typeof(UInt32))
                    {
                        return BitConverter.ToUInt32(array, 0);
                    }

                    if (conversionType == typeof(Int64))
                    {
                        return BitConverter.ToInt64(array, 0);
                    }

                    if (conversionType == typeof(UInt64))
                    {
                        return BitConverter.ToUInt64(array, 0);
                    }

                    if (conversionType == typeof(String))
                    {
                        return Convert.ToBase64String(array);
                    }

                    if (conversionType == typeof(Decimal))
                    {
                        return GetDecimal();
                    }

                    // Other targets get the raw byte array, which the final Convert.ChangeType
                    // usually rejects with InvalidCastException.
                    value = array;
                    break;

                case ValueType.Int64:
                    value = GetInt64(provider);
                    break;

                case ValueType.DateTime:
                    var tempDate = GetDateTime(provider);

                    if (conversionType == typeof(DateTime))
                    {
                        return tempDate;
                    }

                    if (conversionType == typeof(String))
                    {
                        return Temporal.ToString(tempDate, CultureInfo.InvariantCulture);
                    }

                    // Numeric targets get the date's tick count after the range check, so a stored
                    // date beyond the range throws here.
                    value = ToUniversalTicks(tempDate);
                    break;

                case ValueType.TimeSpan:
                    var tempSpan = GetTimeSpan(provider);

                    if (conversionType == typeof(TimeSpan))
                    {
                        return tempSpan;
                    }

                    if (conversionType == typeof(String))
                    {
                        return XmlConvert.ToString(tempSpan);
                    }

                    // Numeric targets get the duration's tick count, for example one second
                    // becomes 10000000.
                    value = tempSpan.Ticks;
                    break;

                case ValueType.UInt64:
                    value = GetUInt64(provider);
                    break;

                case ValueType.UInt32:
                    value = GetUInt32(provider);
                    break;

                case ValueType.Event:
                    if (conversionType == typeof(Event))
                    {
                        // Event, Message and Alarm convert only to their own type and are returned
                        // by reference.
                        return GetEvent();
                    }
                    throw CreateInvalidCastException(type, conversionType);

                case ValueType.Message:
                    if (conversionType == typeof(Message))
                    {
                        return GetMessage();
                    }
                    throw CreateInvalidCastException(type, conversionType);

                case ValueType.Alarm:
                    if (conversionType == typeof(Alarm))
                    {
                        return GetAlarm();
                    }
                    throw CreateInvalidCastException(type, conversionType);

                default:
                    throw CreateInvalidCastException(type, conversionType);
            }

            if (IsDateTime(conversionType))
            {
                // Any scalar reaching this point is read as a tick count, so an Int32 of 10000000
                // becomes a date one second after year 1. It is not based on the Unix epoch.
                var nonNullValue = Convert.ChangeType(value, typeof(Int64), provider);
                return FromUniversalTicks((Int64)nonNullValue);
            }

            if (IsTimeSpan(conversionType))
            {
                var nonNullValue = Convert.ChangeType(value, typeof(Int64), provider);
                // A numeric source is likewise read as ticks, so 10000000 becomes one second.
                return new TimeSpan((Int64)nonNullValue);
            }

            if (conversionType.IsEnum)
            {
                // Undefined numbers are rejected, so flag combinations that are not declared
                // members also fail.
                if (!Enum.IsDefined(conversionType, value))
                {
                    throw new InvalidOperationException(
                        $"Value '{value}' is not defined in an enumeration of type '{conversionType}'.");
                }

                // Text is parsed by member name. Numbers are mapped through Enum.ToObject.
                return value is String text
                    ? Enum.Parse(conversionType, text)
                    : Enum.ToObject(conversionType, value);
            }

            // The remaining targets go through Convert.ChangeType with the caller's provider, so
            // culture rules apply to text targets.
            return Convert.ChangeType(value, conversionType, provider);
        }

        /// <summary>
        /// Returns the HMI value as a 16-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 16-bit unsigned integer.</returns>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        public UInt16 ToUInt16(IFormatProvider provider)
        {
            return ToType<UInt16>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 32-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 32-bit unsigned integer.</returns>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        public UInt32 ToUInt32(IFormatProvider provider)
        {
            return ToType<UInt32>(provider);
        }

        /// <summary>
        /// Returns the HMI value as a 64-bit unsigned integer.
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific format information.</param>
        /// <returns>The result of converting this Value to a 64-bit unsigned integer.</returns>
        [ExcludeFromCodeCoverage]
        [CLSCompliant(false)]
        public UInt64 ToUInt64(IFormatProvider provider)
        {
            return ToType<UInt64>(provider);
        }

        #endregion

        #region ICollection

        /// <summary>
        /// Gets a value indicating whether the list has a fixed size.
        /// </summary>
        /// <value>Always <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsFixedSize => false;

        /// <summary>
        /// Gets a value indicating whether access to the and all dependant schema specified values is synchronized (thread safe).
        /// </summary>
        /// <value>Always <c>false</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSynchronized => false;

        /// <summary>
        /// Gets an object that can be used to synchronize access to the and all dependant schema specified values.
        /// </summary>
        /// <value>Always <c>null</c>.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public object SyncRoot => null;

        #endregion

        #region IDictionary

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <param name="key">The key of the element to get or set.</param>
        /// <returns>
        /// The element with the specified key.
        /// </returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of key/value pairs.</exception>
        /// <exception cref="KeyNotFoundException">The key was not found.</exception>
        object IDictionary.this[object key]
        {
            // Non-string keys throw InvalidCastException from the cast before any lookup.
            get => this[(string)key];
            // The value must already be a Value or null, because no implicit conversion runs
            // through an object cast.
            set => this[(string)key] = (Value)value;
        }

        /// <summary>
        /// Adds an object with the provided key and value to the <see cref="Value" />.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        void IDictionary.Add(Object key, Object value)
        {
            Add((String)key, (Value)value);
        }

        /// <summary>
        /// Determines whether the dictionary contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the dictionary.</param>
        /// <returns><c>true</c> if the dictionary contains an element with the key; otherwise, <c>false</c>.</returns>
        bool IDictionary.Contains(Object key)
        {
            // Like ContainsKey, this throws for non-dictionaries instead of returning false.
            return ContainsKey((String)key);
        }

        /// <summary>
        /// Returns a non-generic enumerator that iterates through the dictionary items.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        /// <exception cref="InvalidOperationException">Value must be a collection of key/value pairs.</exception>
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return GetNonGenericDictionaryEnumerator();
        }

        /// <summary>
        /// Removes the element with the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        void IDictionary.Remove(object key)
        {
            Remove((String)key);
        }

        /// <summary>
        /// Copies the elements of the dictionary to an array, starting at a particular
        /// array index.
        /// </summary>
        /// <param name="array">The one-dimensional array that is the destination of the elements copied from the dictionary.
        /// The array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="InvalidOperationException">The value is not a dictionary.</exception>
        void ICollection.CopyTo(Array array, int index)
        {
            // Only a KeyValuePair<String, Value>[] passes the cast. Other arrays, including
            // object[], throw InvalidCastException, and vectors cannot be copied this way.
            CopyTo((KeyValuePair<String, Value>[])(Object)array, index);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the dictionary items.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        IEnumerator<KeyValuePair<string, Value>> IEnumerable<KeyValuePair<string, Value>>.GetEnumerator()
        {
            // Requires a Map or Struct and throws InvalidOperationException for any other type.
            return GetGenericDictionaryEnumerator();
        }

        /// <summary>
        /// Gets the set of keys in the dictionary.
        /// </summary>
        /// <value>The set of keys in the dictionary.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<String> IReadOnlyDictionary<String, Value>.Keys => Keys;

        /// <summary>
        /// Gets an <see cref="ICollection{T}" /> containing the values of the dictionary.
        /// </summary>
        /// <value>An <see cref="ICollection{T}" /> containing the values of the dictionary.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<Value> IReadOnlyDictionary<String, Value>.Values => Values;

        #endregion

        #region Debugger

        /// <summary>
        /// Represents the <see cref="Value"/> class on the debugger view.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal class ValueDebugView : Value
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ValueDebugView" /> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public ValueDebugView(Value value)
                : base(value)
            {
            }

            /// <summary>
            /// Gets the strongly typed value for the debugger view.
            /// </summary>
            /// <value>The strongly typed value for debugger view.</value>
            /// <exception cref="InvalidOperationException">
            /// Unknown value type.
            /// ------------------------------------
            /// A value of type '{0}' does not support property evaluation.
            /// </exception>
            public Object Value
            {
                get
                {
                    // The type is read once, so the switch and the error message report the same
                    // type.
                    var type = Type;

                    // Collections are copied into new containers, so expanding the view in the
                    // debugger does not enumerate the live payload lazily.
                    return type switch
                    {
                        ValueType.Null => null,
                        ValueType.Bool => GetBool(),
                        ValueType.Int32 => GetInt32(),
                        ValueType.Double => GetDouble(),
                        ValueType.String => GetString(),
                        ValueType.Vector => new List<Value>((IEnumerable<Value>)this),
                        ValueType.Map or ValueType.Struct => (Object)new Dictionary<String, Value>((IDictionary<String, Value>)this),
                        ValueType.Binary => GetBytes(),
                        ValueType.Int64 => GetInt64(),
                        ValueType.DateTime => GetDateTime(),
                        ValueType.TimeSpan => GetTimeSpan(),
                        ValueType.UInt64 => GetUInt64(),
                        ValueType.UInt32 => GetUInt32(),
                        ValueType.Event => GetEvent(),
                        ValueType.Message => GetMessage(),
                        ValueType.Alarm => GetAlarm(),
                        ValueType.Any => throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                                "A value of type '{0}' does not support property evaluation.", type)),
                        _ => throw new InvalidOperationException("Unknown value type."),
                    };
                }
            }
        }

        #endregion
    }
#pragma warning restore SA1402 // FileMayOnlyContainASingleClass
#pragma warning restore SA1204 // StaticElementsMustAppearBeforeInstanceElements
}
