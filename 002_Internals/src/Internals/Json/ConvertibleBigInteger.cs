/*
 * Wraps a BigInteger so that code working through IConvertible can read it. GetTypeCode reports
 * the narrowest type that can hold the value, and the typed To methods then convert with
 * BigInteger's explicit casts, so a caller that switches on the type code and calls the matching
 * method gets an exact value. Values outside the decimal range make GetTypeCode throw
 * OverflowException. Non-numeric targets such as bool, char and DateTime throw
 * InvalidCastException.
 */
using System;
using System.Diagnostics;
using System.Numerics;

namespace Internals.Json
{
    [DebuggerDisplay("{" + nameof(_value) + "}")]
    internal readonly struct ConvertibleBigInteger : IConvertible
    {
        /// <summary>
        /// Returns object so that ToType can use the call as its return expression, but it never
        /// returns normally.
        /// </summary>
        private static object ThrowInvalidCastException(Type type)
        {
            throw new InvalidCastException($"Cannot convert an instance of type '{typeof(BigInteger)}' to an instance of type '{type}'.");
        }

        /// <summary>
        /// The cast is never reached because the call always throws. The generic form lets the
        /// non-numeric To methods return its result under their own return type.
        /// </summary>
        private static T ThrowInvalidCastException<T>()
        {
            return (T)ThrowInvalidCastException(typeof(T));
        }

        /// <summary>
        /// The explicit conversion drops any fractional part, so 2.9m becomes 2 and -2.9m becomes
        /// -2.
        /// </summary>
        public static ConvertibleBigInteger Create(decimal value) =>
            new((BigInteger)value);

        /// <summary>
        /// Truncates like the decimal overload, and NaN or an infinity makes the conversion throw
        /// OverflowException.
        /// </summary>
        public static ConvertibleBigInteger Create(double value) =>
            new((BigInteger)value);

        /// <summary>
        /// Together with s_maxValue, this bounds the Decimal case of GetTypeCode. A value beyond
        /// either bound has no type code, and GetTypeCode throws for it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly BigInteger s_minValue = new(new decimal(-1, -1, -1, true, 0)); // -79,228,162,514,264,337,593,543,950,335

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly BigInteger s_maxValue = new(new decimal(-1, -1, -1, false, 0)); //  79,228,162,514,264,337,593,543,950,335

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly BigInteger _value;

        public ConvertibleBigInteger(BigInteger value)
        {
            _value = value;
        }

        /// <summary>
        /// Finds the narrowest type by comparing against widening bounds one after another, and
        /// zero maps to Byte. For example, -200 gives Int16, 300 gives UInt16, 40000 gives UInt32
        /// and long.MaxValue + 1 gives Decimal.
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
                    {
                        // Each bound is the smallest value of the current signed type, so a value
                        // equal to it stays in that type: -128 gives SByte and -129 gives Int16.
                        if (_value < -128)
                        {
                            if (_value < -32768)
                            {
                                if (_value < -2147483648)
                                {
                                    if (_value < long.MinValue)
                                    {
                                        if (_value < s_minValue)
                                        {
                                            throw new OverflowException("The big integer is smaller than the smallest possible value of a decimal.");
                                        }

                                        return TypeCode.Decimal;
                                    }

                                    return TypeCode.Int64;
                                }

                                return TypeCode.Int32;
                            }

                            return TypeCode.Int16;
                        }

                        return TypeCode.SByte;
                    }

                case 1:
                    {
                        // Values up to 255 are Byte. From 256 to 32767 the result is UInt16 rather
                        // than Int16, because the following checks stop at the signed maxima. A
                        // value between long.MaxValue + 1 and ulong.MaxValue is therefore reported
                        // as Decimal.
                        if (_value > 255)
                        {
                            if (_value > 32767)
                            {
                                if (_value > 2147483647)
                                {
                                    if (_value > long.MaxValue)
                                    {
                                        if (_value > s_maxValue)
                                        {
                                            throw new OverflowException("The big integer is larger than the largest possible value of a decimal.");
                                        }

                                        return TypeCode.Decimal;
                                    }

                                    return TypeCode.UInt64;
                                }

                                return TypeCode.UInt32;
                            }

                            return TypeCode.UInt16;
                        }

                        return TypeCode.Byte;
                    }

                // Sign is only -1, 0 or 1, and zero has already returned, so this branch is not
                // expected to run.
                default:
                    {
                        throw new InvalidOperationException("The sign of the big integer is invalid.");
                    }
            }
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return ThrowInvalidCastException<bool>();
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            // The integral To methods use BigInteger's explicit conversions, which throw
            // OverflowException when the value does not fit the target. A caller that follows the
            // type code from GetTypeCode avoids that.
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

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            // Unlike the integral conversions, the double and float conversions do not throw for
            // large values. They lose precision instead, so digits beyond the floating-point
            // mantissa are rounded away.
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
        /// Formats the digits with the provider's number format, for example its negative sign.
        /// </summary>
        string IConvertible.ToString(IFormatProvider provider)
        {
            return _value.ToString(provider);
        }

        /// <summary>
        /// Only two targets are supported: IConvertible, which returns the boxed wrapper, and
        /// BigInteger, which returns the raw value. Every other target, numeric ones included,
        /// throws InvalidCastException, so numeric conversions must go through the typed To
        /// methods.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType is null)
            {
                throw new ArgumentNullException(nameof(conversionType));
            }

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
