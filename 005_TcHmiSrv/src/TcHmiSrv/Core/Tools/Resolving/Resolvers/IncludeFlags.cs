/*
 * Single-bit include options grouped into composites: Lists is 4 | 8 = 12, Collections is 1 | 2 |
 * 12 = 15, Dictionaries is 16 | 32 = 48, Members is 64 | 128 = 192, and All is 15 | 48 | 192 =
 * 255.
 */
using System;

namespace TcHmiSrv.Core.Tools.Resolving.Resolvers
{
    [Flags]
    public enum IncludeFlags
    {
        // MARK: Values
        None = 0,

        Enumerables = 1 << 0,
        Arrays = 1 << 1,

        GenericLists = 1 << 2,
        NonGenericLists = 1 << 3,
        Lists = GenericLists | NonGenericLists,

        Collections = Enumerables | Arrays | Lists,

        GenericDictionaries = 1 << 4,
        NonGenericDictionaries = 1 << 5,
        Dictionaries = GenericDictionaries | NonGenericDictionaries,

        Properties = 1 << 6,
        Fields = 1 << 7,
        Members = Fields | Properties,

        All = Collections | Dictionaries | Members
    }
}
