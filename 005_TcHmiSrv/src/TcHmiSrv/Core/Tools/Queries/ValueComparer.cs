using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using TcHmiSrv.Core;

namespace TcHmiSrv.Core.Tools.Queries
{
    /// <summary>
    ///     Provides functionality to compare two instances of <see cref="Value" />.
    /// </summary>
    /// <example>
    ///     <c>const string orderBy = "Profile.LastName"; var comparer = new ValueComparer(); values.OrderBy(v =&gt;
    ///     (Value)Extensions.ValueExtensions.ResolveBy(v, orderBy), comparer);</c>
    /// </example>
    public class ValueComparer : Comparer<Value>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<bool> s_boolComparer = Comparer<bool>.Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<DateTime> s_dateTimeComparer = Comparer<DateTime>.Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<double> s_doubleComparer = Comparer<double>.Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<int> s_intComparer = Comparer<int>.Default;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<long> s_longComparer = Comparer<long>.Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<TimeSpan> s_timeSpanComparer = Comparer<TimeSpan>.Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<ulong> s_ulongComparer = Comparer<ulong>.Default;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IComparer<uint> s_uintComparer = Comparer<uint>.Default;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ValueComparer" /> class.
        /// </summary>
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
        public ValueComparer(IComparer<string> stringComparer, IComparer<Event> eventComparer, IComparer<Message> messageComparer, IComparer<Alarm> alarmComparer)
        {
            StringComparer = stringComparer ?? throw new ArgumentNullException(nameof(stringComparer));
            EventComparer = eventComparer ?? throw new ArgumentNullException(nameof(eventComparer));
            MessageComparer = messageComparer ?? throw new ArgumentNullException(nameof(messageComparer));
            AlarmComparer = alarmComparer ?? throw new ArgumentNullException(nameof(alarmComparer));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ValueComparer" /> class.
        /// </summary>
        public ValueComparer()
            : this(System.StringComparer.Ordinal, Comparer<Event>.Default, Comparer<Message>.Default, Comparer<Alarm>.Default)
        {
        }

        /// <summary>
        ///     Gets the <see cref="ValueComparer" /> instance.
        /// </summary>
        /// <value>The <see cref="ValueComparer" /> instance.</value>
        public static Comparer<Value> Default { get; } = new ValueComparer();

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.String" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.String" />.</value>
        public IComparer<string> StringComparer { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.Event" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.Event" />.</value>
        public IComparer<Event> EventComparer { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.Message" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.Message" />.</value>
        public IComparer<Message> MessageComparer { get; }

        /// <summary>
        ///     Gets the implementation that is used when comparing values of type <see cref="Value.Alarm" />.
        /// </summary>
        /// <value>The implementation that is used when comparing values of type <see cref="Value.Alarm" />.</value>
        public IComparer<Alarm> AlarmComparer { get; }

        /// <summary>
        ///     Compares two instances of <see cref="Value" />.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>This method returns <c>-1</c> if <c>x</c> is less than <c>y</c>; returns <c>0</c> if they are equal; returns <c>1</c> is <c>x</c> is greater than <c>y</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="y" /> is <see langword="null" />.</exception>
        /// <exception cref="InvalidOperationException">
        ///     <paramref name="x" /> and <paramref name="y" /> are of different types and the value of <paramref name="x" /> cannot be compared to the value of <paramref name="y" />.
        ///     <para>–or–</para>
        ///     Two arrays of bytes are not equal.
        ///     <para>–or–</para>
        ///     The type of <paramref name="x" /> or <paramref name="y" /> is not supported.
        /// </exception>
        /// <remarks>
        ///     The type of the value is <i>not</i> taken into account when comparing numerical values. Values of type
        ///     <see cref="Value.String" /> are compared according to the string comparer specified in <see cref="StringComparer" />.
        ///     <para />
        ///     Negative zero (<c>-0.0d</c>) and positive zero (<c>+0.0d</c>) are considered equal.
        /// </remarks>
        public override int Compare(Value x, Value y)
        {
            // A null x equals a null y, so null pairs sort together instead of throwing.
            if (x is null)
            {
                if (y is null)
                {
                    return 0;
                }

                // Only a null x paired with a non-null y reaches this throw; a null y with a
                // non-null x is rejected by the check below.
                throw new ArgumentNullException(nameof(x));
            }

            _ = y.ThrowIfNull(nameof(y));

            var xType = x.Type;
            var yType = y.Type;

            // Mixed types are allowed only between the five numeric kinds; every other mismatch
            // falls through to the exception after the switch.
            if (xType != yType)
            {
                switch (xType)
                {
                    case ValueType.Int32:
                        switch (yType)
                        {
                            case ValueType.Double:
                                // An Int32 widens to double without loss, so comparing through
                                // double keeps the exact order here.
                                return s_doubleComparer.Compare(x.GetInt32(), y.GetDouble());

                            case ValueType.Int64:
                                // Both operands fit in long, so the comparison is exact.
                                return s_longComparer.Compare(x.GetInt32(), y.GetInt64());

                            case ValueType.UInt64:
                                // Int32 and UInt64 have no common integral type, so both are
                                // widened to double; UInt64 values above 2^53 can round, so close
                                // large values may compare equal.
                                return s_doubleComparer.Compare(x.GetInt32(), y.GetUInt64());

                            case ValueType.UInt32:
                                // Int32 against UInt32 also goes through double; both fit exactly,
                                // so the order is exact.
                                return s_doubleComparer.Compare(x.GetInt32(), y.GetUInt32());
                        }

                        break;

                    case ValueType.Double:
                        switch (yType)
                        {
                            case ValueType.Int32:
                                return s_doubleComparer.Compare(x.GetDouble(), y.GetInt32());

                            case ValueType.Int64:
                                // Int64 values beyond 2^53 round when widened to double, so for
                                // example 2^53 + 1 compares equal to 9007199254740992.0.
                                return s_doubleComparer.Compare(x.GetDouble(), y.GetInt64());

                            case ValueType.UInt64:
                                return s_doubleComparer.Compare(x.GetDouble(), y.GetUInt64());

                            case ValueType.UInt32:
                                return s_doubleComparer.Compare(x.GetDouble(), y.GetUInt32());
                        }

                        break;

                    case ValueType.Int64:
                        switch (yType)
                        {
                            case ValueType.Int32:
                                return s_longComparer.Compare(x.GetInt64(), y.GetInt32());

                            case ValueType.Double:
                                return s_doubleComparer.Compare(x.GetInt64(), y.GetDouble());

                            case ValueType.UInt64:
                                // Int64 against UInt64 has no common integral type; going through
                                // double may make large values near 2^63 compare equal.
                                return s_doubleComparer.Compare(x.GetInt64(), y.GetUInt64());

                            case ValueType.UInt32:
                                // A UInt32 fits in long, so this stays exact.
                                return s_longComparer.Compare(x.GetInt64(), y.GetUInt32());
                        }

                        break;

                    case ValueType.UInt64:
                        switch (yType)
                        {
                            case ValueType.Int32:
                                return s_doubleComparer.Compare(x.GetUInt64(), y.GetInt32());

                            case ValueType.Int64:
                                return s_doubleComparer.Compare(x.GetUInt64(), y.GetInt64());

                            case ValueType.Double:
                                return s_doubleComparer.Compare(x.GetUInt64(), y.GetDouble());

                            case ValueType.UInt32:
                                // A UInt32 widens to ulong without loss, so this stays exact.
                                return s_ulongComparer.Compare(x.GetUInt64(), y.GetUInt32());
                        }

                        break;

                    case ValueType.UInt32:
                        switch (yType)
                        {
                            case ValueType.Int32:
                                return s_doubleComparer.Compare(x.GetUInt32(), y.GetInt32());

                            case ValueType.Double:
                                return s_doubleComparer.Compare(x.GetUInt32(), y.GetDouble());

                            case ValueType.Int64:
                                return s_longComparer.Compare(x.GetUInt32(), y.GetInt64());

                            case ValueType.UInt64:
                                return s_ulongComparer.Compare(x.GetUInt32(), y.GetUInt64());
                        }

                        break;
                }

                // Reached for any mixed pair outside the numeric table, for example String against
                // Int32, and for numeric pairs the table does not list.
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Cannot compare a value of type '{0}' with a value of type '{1}'.", xType, yType));
            }

            switch (xType)
            {
                case ValueType.Null:
                    // Two Null values are always equal.
                    return 0;

                case ValueType.Bool:
                    return s_boolComparer.Compare(x.GetBool(), y.GetBool());

                case ValueType.Int32:
                    return s_intComparer.Compare(x.GetInt32(), y.GetInt32());

                case ValueType.Double:
                    // The default double comparer orders NaN below every other value and treats
                    // NaN as equal to NaN, so sorts stay consistent when NaN is present.
                    return s_doubleComparer.Compare(x.GetDouble(), y.GetDouble());

                case ValueType.String:
                    return StringComparer.Compare(x.GetString(), y.GetString());

                case ValueType.Binary:
                    // Byte arrays have no ordering; only equal arrays give a result, and any
                    // difference throws instead of returning a sign.
                    var xBytes = x.GetBytes();
                    if (xBytes.SequenceEqual(y.GetBytes()))
                    {
                        return 0;
                    }

                    throw new InvalidOperationException("Cannot compare arrays of bytes that are not equal.");

                case ValueType.Int64:
                    return s_longComparer.Compare(x.GetInt64(), y.GetInt64());

                case ValueType.DateTime:
                    return s_dateTimeComparer.Compare(x.GetDateTime(), y.GetDateTime());

                case ValueType.TimeSpan:
                    return s_timeSpanComparer.Compare(x.GetTimeSpan(), y.GetTimeSpan());

                case ValueType.UInt64:
                    return s_ulongComparer.Compare(x.GetUInt64(), y.GetUInt64());

                case ValueType.UInt32:
                    return s_uintComparer.Compare(x.GetUInt32(), y.GetUInt32());

                case ValueType.Event:
                    return EventComparer.Compare(x.GetEvent(), y.GetEvent());

                case ValueType.Message:
                    return MessageComparer.Compare(x.GetMessage(), y.GetMessage());

                case ValueType.Alarm:
                    return AlarmComparer.Compare(x.GetAlarm(), y.GetAlarm());
            }

            // Vector, Struct, Map and any other type without a case here cannot be ordered, even
            // when both sides share that type.
            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Cannot compare values of type '{0}'.", xType));
        }
    }
}
