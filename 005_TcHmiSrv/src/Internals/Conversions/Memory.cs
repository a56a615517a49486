/*
 * Converts a decimal to and from 16 bytes: the four 32-bit parts from decimal.GetBits, each
 * written with BitConverter in the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Internals.Conversions
{
    internal static class Memory
    {
        private const int IntegersInDecimal = 4;

        public static byte[] GetBytes(this decimal value)
        {
            var list = new List<byte>();

            // GetBits yields four ints, giving 16 bytes, which is the exact length GetDecimal
            // accepts.
            foreach (var integer in decimal.GetBits(value))
                list.AddRange(BitConverter.GetBytes(integer));

            return list.ToArray();
        }

        public static decimal GetDecimal(byte[] bytes)
        {
            bytes.ThrowIfNull(nameof(bytes));

            if (bytes.Length != sizeof(decimal))
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "A decimal must be created from an array that contains exactly {0} bytes.", sizeof(decimal)));

            var integers = new int[IntegersInDecimal];

            for (var index = 0; index < IntegersInDecimal; index++)
                integers[index] = BitConverter.ToInt32(bytes, index * sizeof(int));

            // The decimal constructor still checks the flags part, so 16 arbitrary bytes can be
            // rejected with an ArgumentException.
            return new decimal(integers);
        }
    }
}
