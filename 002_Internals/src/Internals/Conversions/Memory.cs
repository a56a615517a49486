/*
 * Converts a decimal to its 16-byte form and back. decimal.GetBits supplies the four 32-bit parts,
 * and BitConverter handles each part's bytes in the platform's byte order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Internals.Conversions
{
    internal static class Memory
    {
        /// <summary>
        /// sizeof(decimal) is 16 and sizeof(int) is 4, so this value is 4.
        /// </summary>
        private const int IntegersInDecimal = (sizeof(decimal) / sizeof(int));

        #region Decimal

        public static byte[] GetBytes(decimal value)
        {
            var bytes = new List<byte>();

            foreach (var bits in decimal.GetBits(value))
            {
                bytes.AddRange(BitConverter.GetBytes(bits));
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Reads four ints at offsets 0, 4, 8 and 12. Any length other than 16 throws before
        /// reading, and the decimal constructor rejects bits that don't form a valid decimal.
        /// </summary>
        public static decimal GetDecimal(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (bytes.Length != sizeof(decimal))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "A decimal must be created from an array that contains exactly {0} bytes.", sizeof(decimal)));
            }

            var bits = new int[IntegersInDecimal];

            for (var index = 0; index < IntegersInDecimal; index++)
            {
                bits[index] = BitConverter.ToInt32(bytes, (index * sizeof(int)));
            }

            return new decimal(bits);
        }

        #endregion
    }
}
