/*
 * Internal bit flags describing a command group, each a single bit from 0x1 to 0x40, combined with
 * bitwise OR and tested by masking.
 */
using System;
using TcHmiSrv;

namespace TcHmiSrv
{
    [Flags]
    internal enum CommandGroupFlags
    {
        CommandGroupFlag_None = 0x00000000,
        CommandGroupFlag_NoSymbols = 0x00000001,
        CommandGroupFlag_ContainsMethodSubsymbolAccess = 0x00000002,
        CommandGroupFlag_ServerError = 0x00000004,
        CommandGroupFlag_AdminInit = 0x00000008,
        CommandGroupFlag_WebSocket = 0x00000010,
        CommandGroupFlag_ApiCall = 0x00000020,
        CommandGroupFlag_ContainsOfflineCommand = 0x00000040,
        /// <summary>
        /// CommandGroupFlag__ sets the low 28 bits, covering every flag above.
        /// </summary>
        CommandGroupFlag__ = 0x0FFFFFFF,
    }
}
