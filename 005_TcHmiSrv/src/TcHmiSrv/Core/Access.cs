/*
 * Flag enum where None is 0 and ReadWrite is Read | Write = 0b011.
 */
using System;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    [Flags]
    public enum Access
    {
        // MARK: Values
        None = 0b000,

        Read = 0b001,

        Write = 0b010,

        ReadWrite = Read | Write
    }
}
