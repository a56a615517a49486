/*
 * Type tags, not flags: 0x00 to 0x0D are plain value kinds, 0x40 to 0x42 are event kinds, and Any
 * is 0x100.
 */
using System;

// MARK: Using Directives

namespace TcHmiSrv.Core
{
    public enum ValueType
    {
        // MARK: Values
        Null = 0x00,

        Bool = 0x01,

        Int32 = 0x02,
        Double = 0x03,
        String = 0x04,
        Vector = 0x05,
        Map = 0x06,
        Struct = 0x07,
        Binary = 0x08,

        Int64 = 0x09,
        DateTime = 0x0A,
        TimeSpan = 0x0B,
        UInt64 = 0x0C,
        UInt32 = 0x0D,

        Event = 0x40,
        Message = 0x41,
        Alarm = 0x42,

        Any = 0x100
    }
}
