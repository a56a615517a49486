/*
 * Flag values in which Integer and Number each contain every bit of Numeric, and Numeric contains
 * Simple, so a bit test for Numeric also matches Integer and Number.
 */
using System;

// ReSharper disable InconsistentNaming

namespace Internals.Json
{
    [Flags]
    internal enum JsonType
    {
        None = 0,

        Simple = 1,        // 0000 0001

        Numeric = 2 | 1,   // 0000 0011

        Integer = 4 | 2 | 1, // 0000 0111

        Number = 8 | 2 | 1, // 0000 1011

        Boolean = 16, // 0001 0000

        String = 32, // 0010 0000

        Object = 64, // 0100 0000

        Array = 128, // 1000 0000

        /// <summary>
        /// Any sets all eight bits, so it includes every other member.
        /// </summary>
        Any = 255 // 1111 1111
    }
}
