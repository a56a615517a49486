/*
 * A flag set of JSON value kinds in which narrower kinds carry the bits of wider ones: Integer is
 * 7, Number is 11, and Any is 255, covering every kind.
 */
using System;

namespace Internals.Json
{
    [Flags]
    internal enum JsonType
    {
        None = 0,

        Simple = 1,

        Numeric = 1 << 1 | Simple,

        Integer = 1 << 2 | Numeric,

        Number = 1 << 3 | Numeric,

        Boolean = 1 << 4,

        String = 1 << 5,

        Object = 1 << 6,

        Array = 1 << 7,

        Any = (1 << 8) - 1
    }
}
