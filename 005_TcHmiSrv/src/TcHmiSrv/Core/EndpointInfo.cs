/*
 * Single-bit flags 1, 2, 4 and 8 that combine by bitwise OR; None is zero.
 */
using System;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    [Flags]
    public enum EndpointInfo
    {
        // MARK: Values
        None = 0,
        Local = 1 << 0,

        Remote = 1 << 1,

        Internal = 1 << 2,

        Persistent = 1 << 3
    }
}
