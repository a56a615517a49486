/*
 * Hidden, mutable command mapping contract: internal option flags, a LastSent long, a symbol name
 * and a hash are read and written directly, while path, mapping, domain, result and symbol options
 * are only set through methods, with Unset offered alongside.
 */
using System;
using System.ComponentModel;

// MARK: Using Directives

namespace TcHmiSrv.Core
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface ICommandMapper
    {
        // MARK: Properties
        InternalCommandOption Flags
        {
            get;
            set;
        }

        long LastSent
        {
            get;
            set;
        }

        string SymbolName
        {
            get;
            set;
        }

        uint Hash
        {
            get;
            set;
        }


        // MARK: Methods
        void SetPath(string path);

        void SetMapping(string mapping);

        void SetDomain(string domain);

        void SetResult(ErrorValue result);

        void SetSymbolOptions(Value options);

        void Unset();
    }
}
