/*
 * Hidden, mutable mapping contract with read-write change state and group flags, plus an Unset
 * method.
 */
using System;
using System.ComponentModel;

// MARK: Using Directives

namespace TcHmiSrv.Core
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface ICommandGroupMapper
    {
        // MARK: Properties
        MapperChangeState ChangeState
        {
            get;
            set;
        }

        CommandGroupFlags Flags
        {
            get;
            set;
        }


        // MARK: Methods
        void Unset();
    }
}
