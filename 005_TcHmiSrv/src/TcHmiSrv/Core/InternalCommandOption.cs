/*
 * Single-bit internal command flags from 1 << 0 up to 1 << 21, hidden from editor browsing and
 * combined by bitwise OR. For example Mapped | Method is 64 + 256 = 320, and testing one flag
 * means masking, as in (value & Mapped) != 0.
 */
using System;
using System.ComponentModel;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum InternalCommandOption
    {
        // MARK: Values
        None = 0,

        Changed = 1 << 0,
        NotFound = 1 << 1,
        Invalid = 1 << 2,
        Skip = 1 << 3,
        Prepared = 1 << 4,

        Mapped = 1 << 6,
        Offline = 1 << 7,
        Method = 1 << 8,
        Sub = 1 << 9,

        AdminInit = 1 << 10,
        Config = 1 << 11,
        Unchanged = 1 << 12,

        Raw = 1 << 13,
        PreserveWriteValue = 1 << 14,
        KeyAccess = 1 << 15,
        Relocated = 1 << 16,

        HasWriteValue = 1 << 17,
        HasReadValue = 1 << 18,

        SubsymbolMapping = 1 << 19,

        SubsymbolHandled = 1 << 20,

        SkipValidatingSymbolName = 1 << 21
    }
}
