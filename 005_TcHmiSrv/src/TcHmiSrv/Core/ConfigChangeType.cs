using System;

// MARK: Using-Directives

namespace TcHmiSrv.Core
{
    /// <summary>
    /// The Before values sit in the low nibble and the On values in the high nibble.
    /// </summary>
    [Flags]
    public enum ConfigChangeType
    {
        // MARK: Values
        BeforeChange = 0b00000001,

        BeforeDelete = 0b00000010,

        BeforeRename = 0b00000100,

        OnChange = 0b00010000,

        OnDelete = 0b00100000,

        OnRename = 0b01000000,

        // MARK: BeforeGroup
        AllBefore = 0b00001111,


        // MARK: OnGroup
        AllOn = 0b11110000,


        // MARK: All
        All = AllBefore | AllOn
    }
}
