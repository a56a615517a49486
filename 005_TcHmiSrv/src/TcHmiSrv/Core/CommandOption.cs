/*
 * Public command option flags, each a single bit from 1 << 0 to 1 << 19, so any set of them can be
 * OR-combined; for example Add | Replace is 64 + 128 = 192.
 */
using System;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    [Flags]
    public enum CommandOption
    {
        // MARK: Values
        None = 0,
        SendWriteValue = 1 << 0,
        SendErrorMessage = 1 << 1,

        Poll = 1 << 2,

        Offline = 1 << 3,

        Config = 1 << 4,

        UniqueHash = 1 << 5,

        Add = 1 << 6,
        Replace = 1 << 7,

        ValidateRead = 1 << 9,

        Delete = 1 << 10,

        PagingHandled = 1 << 11,

        Transaction = 1 << 12,

        ProcessTimingAsTimespan = 1 << 13,

        Import = 1 << 14,

        Extension1 = 1 << 16,
        Extension2 = 1 << 17,
        Extension3 = 1 << 18,
        Extension4 = 1 << 19
    }
}
