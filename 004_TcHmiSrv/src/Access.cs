/*
 * Read and write access flags; ReadWrite is Read | Write (1 | 2 = 3).
 */
using System;
using TcHmiSrv;

namespace TcHmiSrv
{
    [Flags]
    public enum Access
    {
        Access_None = 0x00000000,
        Access_Read = 0x00000001,
        Access_Write = 0x00000002,
        Access_ReadWrite = 0x00000003,
    }
}
