/*
 * Change states as separate bits 1, 2, 4 and 8 with INVALID at 0, hidden from editor browsing and
 * not marked [Flags].
 */
using System.ComponentModel;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum MapperChangeState
    {
        // MARK: Values
        CHANGESTATE_INVALID = 0b0000,

        CHANGESTATE_CHANGED = 0b0001,

        CHANGESTATE_UNCHANGED = 0b0010,

        CHANGESTATE_FORCE = 0b0100,

        CHANGESTATE_RUN_ONCE = 0b1000
    }
}
