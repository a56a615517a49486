/*
 * Contract mapping an unsigned 32-bit error code to a string.
 */
using System;

namespace TcHmiSrv.Core.Tools.Management
{
    public interface IErrorProvider
    {
        // MARK: Methods
        string ErrorString(UInt32 errorCode);
    }
}
