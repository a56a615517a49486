using System;
using System.Collections.Generic;
using System.Linq;
using Internals.Collections.Generic.Extensions;

namespace TcHmiSrv.Core.Tools.Queries
{
    /// <summary>
    ///     Provides functionality to determine whether two instances of <see cref="Value" /> are equal.
    /// </summary>
    public class ValueEqualityComparer : EqualityComparer<Value>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ValueEqualityComparer" /> class.
        /// </summary>
        /// <param name="relaxedTypeComparison">Determines whether two instances of different <see cref="ValueType" />s are considered equal.</param>
        /// <param name="stringComparer">
        ///     The implementation to use when comparing values of type
        ///     <see cref="Value.String" />.
        /// </param>
        /// <param name="eventComparer">
        ///     The implementation to use when comparing values of type
        ///     <see cref="Value.Event" />.
        /// </param>
        /// <param name="messageComparer">
        ///     The implementation to use when comparing values of type
        ///     <see cref="Value.Message" />.
        /// </param>
        /// <param name="alarmComparer">
        ///     The implementation to use when comparing values of type
        ///     <see cref="Value.Alarm" />.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="stringComparer" /> is <see langword="null" />.
        ///     <para>-or-</para>
        ///     <paramref name="eventComparer" /> is <see langword="null" />.
        ///     <para>-or-</para>
        ///     <paramref name="messageComparer" /> is <see langword="null" />.
        ///     <para>-or-</para>
        ///     <paramref name="alarmComparer" /> is <see langword="null" />.
        /// </exception>
        public ValueEqualityComparer(bool relaxedTypeComparison, IEqualityComparer<string> stringComparer, IEqualityComparer<Event> eventComparer, IEqualityComparer<Message> messageComparer, IEqualityComparer<Alarm> alarmComparer)
        {
            RelaxedTypeComparison = relaxedTypeComparison;
            StringComparer = stringComparer ?? throw new ArgumentNullException(nameof(stringComparer));
            EventComparer = eventComparer ?? throw new ArgumentNullException(nameof(eventComparer));
            MessageComparer = messageComparer ?? throw new ArgumentNullException(nameof(messageComparer));
            AlarmComparer = alarmComparer ?? throw new ArgumentNullException(nameof(alarmComparer));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ValueEqualityComparer" /> class.
        /// </summary>
        /// <param name="relaxedTypeComparison">Determines whether two instances of different <see cref="ValueType" />s are considered equal.</param>
        public ValueEqualityComparer(bool relaxedTypeComparison)
            : this(relaxedTypeComparison, System.StringComparer.Ordinal, EqualityComparer<Event>.Default, EqualityComparer<Message>.Default, EqualityComparer<Alarm>.Default)
        {
        }

        /// <summary>
        ///     Gets the <see cref="ValueEqualityComparer" /> instance.
        /// </summary>
        /// <value>The <see cref="ValueEqualityComparer" /> instance.</value>
        public static EqualityComparer<Value> Default { get; } = new ValueEqualityComparer(false);

        /// <summary>
        ///     Gets the <see cref="ValueEqualityComparer" /> instance that considers objects of different types equal.
        /// </summary>
        /// <value>The <see cref="ValueEqualityComparer" /> instance that considers objects of different types equal.</value>
        public static EqualityComparer<Value> Relaxed { get; } = new ValueEqualityComparer(true);

        /// <summary>
        ///     Gets the value that determines whether two instances of different <see cref="ValueType" />s are considered equal.
        /// </summary>
        /// <value>The value that determines whether two instances of different <see cref="ValueType" />s are considered equal.</value>
        public bool RelaxedTypeComparison { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.String" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.String" />.</value>
        public IEqualityComparer<string> StringComparer { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.Event" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.Event" />.</value>
        public IEqualityComparer<Event> EventComparer { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.Message" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.Message" />.</value>
        public IEqualityComparer<Message> MessageComparer { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.Alarm" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.Alarm" />.</value>
        public IEqualityComparer<Alarm> AlarmComparer { get; }

        /// <summary>
        /// Type equality ignores the kind of value, except that in relaxed mode Map and Struct
        /// count as the same type; numeric kinds are never merged, so Int32 1 does not equal Int64
        /// 1.
        /// </summary>
        private bool Equals(ValueType x, ValueType y)
        {
            if (x == y)
            {
                return true;
            }

            return RelaxedTypeComparison && ((x == ValueType.Map && y == ValueType.Struct) || (x == ValueType.Struct && y == ValueType.Map));
        }

        /// <summary>
        ///     Determines whether two instances of <see cref="Value" /> are equal.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns><see langword="true" /> if two instances are equal; <see langword="false" /> otherwise.</returns>
        /// <remarks>
        ///     Negative zero (<c>-0.0d</c>) and positive zero (<c>+0.0d</c>) are considered equal.
        ///     <para />
        ///     Values of type <see cref="Value.Binary" />, that is, byte arrays, are compared element-wise.
        /// </remarks>
        public override bool Equals(Value x, Value y)
        {
            if (x is null)
            {
                return y is null;
            }

            if (y is null)
            {
                return false;
            }

            // The CLR type check rejects different Value subclasses before the type switch;
            // IsEmpty must also match on both sides.
            if (x.GetType() != y.GetType() || x.IsEmpty != y.IsEmpty)
            {
                return false;
            }

            var type = x.Type;
            if (!Equals(type, y.Type))
            {
                return false;
            }

            switch (type)
            {
                case ValueType.Null:
                    return true;

                case ValueType.Bool:
                    return x.GetBool() == y.GetBool();

                case ValueType.Int32:
                    return x.GetInt32() == y.GetInt32();

                case ValueType.Double:
                    // With ==, -0.0 equals +0.0, as the remarks state, but NaN never equals NaN,
                    // so a NaN value is not equal even to itself.
                    return x.GetDouble() == y.GetDouble();

                case ValueType.String:
                    return StringComparer.Equals(x.GetString(), y.GetString());

                case ValueType.Vector:
                    // Vectors are compared element by element in order, using this comparer
                    // recursively, so nested values keep the same relaxed or strict rule.
                    return Enumerable.SequenceEqual<Value>(x, y, this);

                case ValueType.Struct:
                case ValueType.Map:
                    // A Map can be compared with a Struct here only when relaxed mode let the type
                    // check pass; entries are compared recursively with this comparer.
                    return DictionaryExtensions.SequenceEqual<string, Value>(x, y, this);

                case ValueType.Binary:
                    var xBytes = x.GetBytes();
                    return xBytes.SequenceEqual(y.GetBytes());

                case ValueType.Int64:
                    return x.GetInt64() == y.GetInt64();

                case ValueType.DateTime:
                    return DateTime.Equals(x.GetDateTime(), y.GetDateTime());

                case ValueType.TimeSpan:
                    return TimeSpan.Equals(x.GetTimeSpan(), y.GetTimeSpan());

                case ValueType.UInt64:
                    return x.GetUInt64() == y.GetUInt64();

                case ValueType.UInt32:
                    return x.GetUInt32() == y.GetUInt32();

                case ValueType.Event:
                    return EventComparer.Equals(x.GetEvent(), y.GetEvent());

                case ValueType.Message:
                    return MessageComparer.Equals(x.GetMessage(), y.GetMessage());

                case ValueType.Alarm:
                    return AlarmComparer.Equals(x.GetAlarm(), y.GetAlarm());

                default:
                    // Types without a case are never equal, even to an identical instance.
                    return false;
            }
        }

        /// <summary>
        ///     Gets the hash code for the specified instance of <see cref="Value" />.
        /// </summary>
        /// <param name="obj">The value.</param>
        /// <returns>A hash code of the value.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="obj" /> is <see langword="null" />.</exception>
        public override int GetHashCode(Value obj)
        {
            _ = obj.ThrowIfNull(nameof(obj));
            // The hash follows the rules above: a Struct hashes like a Map in relaxed mode, and
            // strings are hashed with the configured string comparer.
            var type = obj.Type;
            if (type == ValueType.String && !obj.IsEmpty)
            {
                return StringComparer.GetHashCode(obj.GetString());
            }

            return (RelaxedTypeComparison && type == ValueType.Struct ? ValueType.Map : type).GetHashCode();
        }
    }
}
