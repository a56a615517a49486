/*
 * Exposes a settable name and read-only domain, parameters, value type and severity.
 */
using System;


namespace TcHmiSrv
{
    public interface ILocalizable
    {
        String Name { get; set; }

        String Domain { get; }

        Value Parameters { get; }

        /// <summary>
        /// Resolves to TcHmiSrv.ValueType, because the enclosing namespace wins over the using
        /// System import.
        /// </summary>
        ValueType Type { get; }

        Severity Severity { get; }
    }
}
