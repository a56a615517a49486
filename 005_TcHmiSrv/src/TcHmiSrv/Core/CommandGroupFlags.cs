/*
 * Bit flags for a command group, hidden from editor browsing; members 1 << 0 to 1 << 7 are single
 * bits, while CommandGroupFlag__ is 0x0fffffff, which sets the low 28 bits and so contains every
 * flag above it.
 */
using System;
using System.ComponentModel;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    [Flags]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum CommandGroupFlags
    {
        // MARK: Values
        CommandGroupFlag_None = 0,
        CommandGroupFlag_NoSymbols = 1 << 0,
        CommandGroupFlag_ContainsMethodSubsymbolAccess = 1 << 1,

        CommandGroupFlag_ServerError = 1 << 2,

        CommandGroupFlag_AdminInit = 1 << 3,

        CommandGroupFlag_WebSocket = 1 << 4,

        CommandGroupFlag_ApiCall = 1 << 5,

        CommandGroupFlag_ContainsOfflineCommand = 1 << 6,

        CommandGroupFlag_IgnoreAdditionalProcessing = 1 << 7,

        CommandGroupFlag__ = 0x0fffffff,
    }
}
