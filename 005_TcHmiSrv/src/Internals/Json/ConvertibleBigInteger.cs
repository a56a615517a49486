/*
 * Wraps a BigInteger in an IConvertible so it can pass through Convert and other
 * IConvertible-based APIs. GetTypeCode reports the narrowest CLR integral type, or Decimal, whose
 * range holds the value. The numeric To* members convert with BigInteger's explicit casts.
 * Boolean, Char and DateTime conversions always throw InvalidCastException, and ToType accepts
 * only IConvertible or BigInteger.
 */
using System;
using System.Numerics;

namespace Internals.Json
{
    [global::System.Diagnostics.DebuggerDisplay("{_value}")]
    internal readonly struct ConvertibleBigInteger : IConvertible
    {
        /// <summary>
        /// Decimal's bounds widened to BigInteger, about ±7.9e28. They are the last range
        /// GetTypeCode accepts before it throws OverflowException.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private static readonly BigInteger s_minValue = new BigInteger(decimal.MinValue);

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private static readonly BigInteger s_maxValue = new BigInteger(decimal.MaxValue);

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly BigInteger _value;

        public ConvertibleBigInteger(BigInteger value)
        {
            _value = value;
        }

        /// <summary>
        /// Declared to return object so callers can use it in return position; it always throws, so
        /// no value is ever returned.
        /// </summary>
        private static object ThrowInvalidCastException(Type type)
        {
            throw new InvalidCastException($"Cannot convert an instance of type '{typeof(BigInteger)}' to an instance of type '{type}'.");
        }

        /// <summary>
        /// Generic form for the typed To* members; the cast never runs because the inner call
        /// throws first.
        /// </summary>
        private static T ThrowInvalidCastException<T>()
        {
            return (T)ThrowInvalidCastException(typeof(T));
        }

        /// <summary>
        /// The explicit conversion drops any fraction toward zero, so 2.7m becomes 2 and -2.7m
        /// becomes -2.
        /// </summary>
        public static ConvertibleBigInteger Create(decimal value)
        {
            return new ConvertibleBigInteger((BigInteger)value);
        }

        /// <summary>
        /// Truncates like the decimal overload; BigInteger's conversion throws OverflowException
        /// for NaN or an infinity.
        /// </summary>
        public static ConvertibleBigInteger Create(double value)
        {
            return new ConvertibleBigInteger((BigInteger)value);
        }

        /// <summary>
        /// Zero is reported as Byte before the sign switch. Negative values climb through the
        /// signed types: -200 fails the SByte test because it is below -128, then passes the Int16
        /// test, giving Int16. Positive values use the byte and unsigned checks, so 300 gives
        /// UInt16.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            if (_value.IsZero)
            {
                return TypeCode.Byte;
            }

            switch (_value.Sign)
            {
                case -1:
                    if (_value >= sbyte.MinValue)
                    {
                        return TypeCode.SByte;
                    }
                    if (_value >= short.MinValue)
                    {
                        return TypeCode.Int16;
                    }
                    if (_value >= int.MinValue)
                    {
                        return TypeCode.Int32;
                    }
                    if (_value >= long.MinValue)
                    {
                        return TypeCode.Int64;
                    }
                    // Values below long.MinValue but within decimal's range map to Decimal;
                    // anything smaller throws.
                    if (_value >= s_minValue)
                    {
                        return TypeCode.Decimal;
                    }
                    throw new OverflowException("The big integer is smaller than the smallest possible value of a decimal.");
                case 1:
                    if (_value <= byte.MaxValue)
                    {
                        return TypeCode.Byte;
                    }
                    // The UInt16 and UInt32 bounds are the signed maxima, so 40000 is reported as
                    // UInt32, not UInt16.
                    if (_value <= short.MaxValue)
                    {
                        return TypeCode.UInt16;
                    }
                    if (_value <= int.MaxValue)
                    {
                        return TypeCode.UInt32;
                    }
                    // Positive values above int.MaxValue up to ulong.MaxValue report UInt64, even
                    // if they fit in Int64; 5,000,000,000 gives UInt64.
                    if (_value <= ulong.MaxValue)
                    {
                        return TypeCode.UInt64;
                    }
                    if (_value <= s_maxValue)
                    {
                        return TypeCode.Decimal;
                    }
                    throw new OverflowException("The big integer is larger than the largest possible value of a decimal.");
                default:
                    throw new InvalidOperationException("The sign of the big integer is invalid.");
            }
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return ThrowInvalidCastException<bool>();
        }

        /// <summary>
        /// Each numeric To* relies on BigInteger's explicit cast, which throws OverflowException
        /// when the value is outside the target's range, such as 300 to byte. The provider is
        /// ignored.
        /// </summary>
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return (byte)_value;
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            return ThrowInvalidCastException<char>();
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException($"Cannot convert an instance of type '{typeof(BigInteger)}' to an instance of type '{typeof(DateTime)}'.");
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return (decimal)_value;
        }

        /// <summary>
        /// Integers above 2^53 cannot all be represented as double, so large values may be rounded.
        /// </summary>
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return (double)_value;
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return (short)_value;
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return (int)_value;
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return (long)_value;
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return (sbyte)_value;
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return (float)_value;
        }

        /// <summary>
        /// Only the string form uses the provider, which is passed on to BigInteger.ToString.
        /// </summary>
        string IConvertible.ToString(IFormatProvider provider)
        {
            return _value.ToString(provider);
        }

        /// <summary>
        /// Only IConvertible, which returns this struct boxed, and BigInteger, which returns the
        /// raw value, are accepted. A null type throws ArgumentNullException, and every other type,
        /// including the primitive types, throws InvalidCastException.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            _ = conversionType ?? throw new ArgumentNullException(nameof(conversionType));

            if (conversionType == typeof(IConvertible))
            {
                return this;
            }

            if (conversionType == typeof(BigInteger))
            {
                return _value;
            }

            return ThrowInvalidCastException(conversionType);
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return (ushort)_value;
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return (uint)_value;
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return (ulong)_value;
        }
    }
}
